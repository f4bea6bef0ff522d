using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using Xunit;

/// <summary>The package stand-ins (TextMeshPro, Addressables) driven through the game's own classes.</summary>
public class PackageTests
{
    /// <summary>
    /// Runs before every test, so each one starts from a reset host.
    /// </summary>
    public PackageTests()
    {
        Host.Reset();
        Host.Start();
    }

    /// <summary>
    /// An empty component that only hosts the coroutine.
    /// </summary>
    class Runner : MonoBehaviour { }

    [Fact]
    public void TextBoxTypesTheTextOnePageAtATime()
    {
        var box = new GameObject("TextBox", typeof(RectTransform)).AddComponent<TextBoxProController>();
        box.Settings = ScriptableObject.CreateInstance<TextSettings>();
        var events = new List<string>();
        box.gameObject.Connect("PageFinished", _ => events.Add("page"));
        box.gameObject.Connect("TextFinished", _ => events.Add("text"));

        box.gameObject.DispatchEvent("SetText", new StringEvent("<b>Hi</b> you<page>Bye"));
        Host.RunFor(0.1f);
        // After 0.1 seconds the typing is partway through "Hi you".
        Assert.InRange(box.TextComp.maxVisibleCharacters, 1, 5);
        Host.RunFor(1f);
        // Tags do not count: "Hi you" is 6 visible characters.
        Assert.Equal(6, box.TextComp.maxVisibleCharacters);
        Assert.Equal(new[] { "page" }, events);

        box.gameObject.DispatchEvent("NextPage");
        Host.RunFor(1f);
        Assert.Equal(2, box.TextComp.pageToDisplay);
        // The count runs across pages: 6 + "Bye" (3) = 9.
        Assert.Equal(9, box.TextComp.maxVisibleCharacters);
        Assert.Equal(new[] { "page", "page", "text" }, events);
    }

    static RectTransform Sized(string name, float width, float height)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    [Fact]
    public void WordBoxKeepsTheLinesBeforeANewlineAndGoesOnPastAnOverflowOfImmediateText()
    {
        var box = new GameObject("Box", typeof(RectTransform)).AddComponent<TextBoxController>();
        // The group is 25 high and lines are 10 high, so two lines fit. Words are 40 wide in 100,
        // so two words fit per line.
        box.GroupPrefab = Sized("Group", 100, 25);
        box.LinePrefab = Sized("Line", 100, 10);
        box.WordPrefab = Sized("Word", 40, 10).gameObject.AddComponent<UnityEngine.UI.Text>();
        string Shown()
        {
            Host.Frame();
            var lines = new List<string>();
            foreach (Transform line in box.transform.GetChild(0))
            {
                var words = new List<string>();
                foreach (Transform word in line) words.Add(word.GetComponent<UnityEngine.UI.Text>().text);
                lines.Add(string.Join(" ", words));
            }
            return string.Join("|", lines);
        }

        box.gameObject.DispatchEvent("SetTextImmediate", new StringEvent("a b\nc d\ne f"));
        // The third line overflows and is held back.
        Assert.Equal("a b|c d", Shown());

        box.gameObject.DispatchEvent("FinishText");
        // The cleared group goes at the frame's end, so the new one is the second child.
        box.transform.GetChild(1).GetChild(0).GetChild(0).gameObject.DispatchEvent("WordSet");
        Assert.Equal("e f", Shown());
    }

    [Fact]
    public void J14_DatabaseLoadsItsAssetsInsideACoroutine()
    {
        var script = new TextAsset("title: Start") { name = "Script" };
        Assets.Register("guid-1", script);
        var db = new TextAssetDatabase();
        JsonUtility.FromJsonOverwrite("{\"SerializedAssets\":[{\"AssetTag\":\"Script\",\"AssetRef\":{\"m_AssetGUID\":\"guid-1\"}}]}", db);
        AsyncOperationHandle<TextAsset>[] loaded = null;

        new GameObject("runner").AddComponent<Runner>().StartCoroutine(db.LoadAllAssetsRoutine(handles => loaded = handles));
        // Loading is flagged as soon as the coroutine starts. The handles arrive only on the
        // second frame.
        Assert.True(db.AreAssetsLoading);
        Host.Frame();
        Assert.Null(loaded);
        Host.Frame();

        Assert.False(db.AreAssetsLoading);
        Assert.Equal(AsyncOperationStatus.Succeeded, loaded[0].Status);
        Assert.Same(script, loaded[0].Result);
    }

    [Fact]
    public void J14_RoomDatabaseReadTwiceListsEachRoomOnce()
    {
        var db = new RoomDatabase();
        string json = "{\"SerializedRooms\":[{\"RoomName\":\"Hall\",\"SceneName\":\"Town\"}]}";

        JsonUtility.FromJsonOverwrite(json, db);
        // Reading the same JSON twice must not list Hall twice for Town.
        JsonUtility.FromJsonOverwrite(json, db);

        Assert.Equal(new[] { "Hall" }, db.SceneToRoomsMap["Town"]);
    }
}
