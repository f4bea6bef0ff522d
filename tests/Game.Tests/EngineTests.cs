using System.Collections;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class EngineTests
{
    public EngineTests()
    {
        Host.Reset();
    }

    [Fact]
    public void J43_PrefabChildInstantiatesOnFirstUpdateAndRebuildsAfterDeferredDestroy()
    {
        GameObject prefab = Host.CreatePrefab("Lamp");
        var holder = new GameObject("Holder") { layer = 5 };
        var child = holder.AddComponent<PrefabChild>();
        child.ChildPrefab = prefab;

        // The first frame creates the instance with the prefab's name, parents it to the holder
        // and gives it the holder's layer 5.
        Host.Frame();
        GameObject first = child.PrefabInstance;
        Assert.Equal("Lamp", first.name);
        Assert.Equal(holder.transform, first.transform.parent);
        Assert.Equal(5, first.layer);

        // Destroy is deferred. The object still tests true until the frame ends and only then
        // compares equal to null. The following frame builds a new, different instance.
        Object.Destroy(first);
        Assert.True(first);
        Host.Frame();
        Assert.True(first == null);
        Host.Frame();
        Assert.NotNull(child.PrefabInstance);
        Assert.NotSame(first, child.PrefabInstance);
    }

    /// <summary>The main camera with the game's OutlinePostProcess, run for a frame.</summary>
    static OutlinePostProcess PostProcessCamera()
    {
        // The setup callback adds a Camera and tags it MainCamera. The frame that follows runs the
        // component's Start.
        TestScene.Begin();
        var post = TestScene.Make<OutlinePostProcess>(p => p.gameObject.AddComponent<Camera>().gameObject.tag = "MainCamera");
        Host.Frame();
        return post;
    }

    [Fact]
    public void J24_OutlinePostProcessStartSetsUpItsHelperCamerasAndBlur()
    {
        OutlinePostProcess post = PostProcessCamera();

        // Index 1 is the helper camera made under the post-process camera. It must stay disabled
        // and render only the Outline layer, and the Blur must be left off.
        Camera outline = post.GetComponentsInChildren<Camera>()[1];
        Assert.Equal("OutlineCamera", outline.name);
        Assert.False(outline.enabled);
        Assert.Equal(1 << LayerMask.NameToLayer("Outline"), outline.cullingMask);
        Assert.False(post.GetComponent<UnityStandardAssets.ImageEffects.Blur>().enabled);
    }

    [Fact]
    public void J24_ASecondPostProcessCameraStartsBesideAnObjectOnTheOutlineLayer()
    {
        TestScene.Begin();
        // The sign is on the Outline layer before either camera starts, and neither camera is
        // tagged MainCamera. The test passes if starting both cameras and then removing the sign
        // records no exception.
        var sign = new GameObject("Sign") { layer = LayerMask.NameToLayer("Outline") };
        for (int i = 0; i < 2; i++)
        {
            TestScene.Make<OutlinePostProcess>(p => p.gameObject.AddComponent<Camera>());
        }
        Host.Frame();
        OutlinePostProcess.RemoveOutlinedObject(sign);

        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J24_TheCameraRendersEachFrameSoAResizedScreenSwitchesTheOutlineKeyword()
    {
        PostProcessCamera();
        var sizes = new List<Vector2Int>();
        Game.GameSession.Connect("ResolutionChanged", d => sizes.Add(((ResolutionEventData)d).NewRes));

        // Screen size is shared static state, so the finally restores 1920 × 1080 even if the
        // frame throws.
        Screen.width = 1280;
        Screen.height = 720;
        try
        {
            Host.Frame();
        }
        finally
        {
            Screen.width = 1920;
            Screen.height = 1080;
        }

        // One frame at the new size must raise ResolutionChanged exactly once, with 1280 × 720,
        // and enable the matching shader keyword.
        Assert.Equal(new[] { new Vector2Int(1280, 720) }, sizes);
        Assert.True(Shader.IsKeywordEnabled("RES_1280x720"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void J41_ASpawnedPrefabsColorDelegateIsBoundToTheCopy()
    {
        GameObject prefab = Host.CreatePrefab("Lamp");
        // Set assigns the private listen event name and returns the component. The colour delegate
        // targets the prefab's own SpriteRenderer.
        var cycle = prefab.AddComponent<CycleColorOnEvent>().Set("_ListenEventName", (Events)"Cycle");
        cycle.VariableList.Add(Color.cyan);
        cycle.ColorToCycle.TargetObject = prefab.AddComponent<SpriteRenderer>();
        cycle.ColorToCycle.PropInfo = typeof(SpriteRenderer).GetProperty("color");

        // After Instantiate, the copy's delegate must point at the copy's renderer: the copy turns
        // cyan and the prefab stays white.
        GameObject lamp = Object.Instantiate(prefab);
        lamp.DispatchEvent("Cycle");

        Assert.Empty(Host.Exceptions);
        Assert.Equal(Color.cyan, lamp.GetComponent<SpriteRenderer>().color);
        Assert.Equal(Color.white, prefab.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void J41_ADelegateGivenANewTargetReadsAndWritesThatTarget()
    {
        var first = new GameObject("First").AddComponent<SpriteRenderer>();
        var second = new GameObject("Second").AddComponent<SpriteRenderer>();
        second.color = Color.blue;
        var color = new UEAT.ColorPropertyDelegate { TargetObject = first, PropInfo = typeof(SpriteRenderer).GetProperty("color") };

        // Reassigning TargetObject moves both reads and writes. GetValue sees the second object's
        // blue, and SetValue leaves the first object white.
        color.TargetObject = second;
        Assert.Equal(Color.blue, color.GetValue());
        color.SetValue(Color.cyan);

        Assert.Equal(Color.cyan, second.color);
        Assert.Equal(Color.white, first.color);
    }

    [Fact]
    public void J43_UIBoxCollider2DFollowsItsRectsSizeAndPivot()
    {
        var box = new GameObject("Button", typeof(RectTransform)).AddComponent<UIBoxCollider2D>();
        var rect = (RectTransform)box.transform;

        // With pivot (0, 0), the rect's centre lies half its size from the pivot. The collider
        // offset is therefore (200·0.5, 50·0.5) = (100, 25).
        rect.sizeDelta = new Vector2(200, 50);
        rect.pivot = Vector2.zero;

        Assert.Equal(new Vector2(200, 50), box.TargetCollider.size);
        Assert.Equal(new Vector2(100, 25), box.TargetCollider.offset);
    }

    [Fact]
    public void J43_TextMeshSpriteAnimationCyclesTheSpriteIndex()
    {
        var text = new GameObject("Emoji").AddComponent<TMPro.TextMeshProUGUI>();
        text.text = "<sprite=2>";
        var anim = text.gameObject.AddComponent<TextMeshSpriteAnimation>();
        anim.StartFrame = 2;
        anim.EndFrame = 4;
        anim.FrameRate = 10;

        // The first frame starts the animation, and at 10 frames per second each 0.1 s step moves
        // one sprite. The index goes from 2 to 3 and then wraps to 2, so EndFrame 4 is never
        // shown.
        Host.Frame();
        Host.Frame(0.1f);
        Assert.Equal(3, text.textInfo.characterInfo[0].spriteIndex);
        Host.Frame(0.1f);
        Assert.Equal(2, text.textInfo.characterInfo[0].spriteIndex);
    }

    /// <summary>
    /// Gives the fitter fixed layout sizes to read: minimum 40 × 10 and preferred 100 × 100.
    /// </summary>
    class Label : MonoBehaviour, UnityEngine.UI.ILayoutElement
    {
        public float minWidth => 40;
        public float preferredWidth => 100;
        public float minHeight => 10;
        public float preferredHeight => 100;
    }

    [Fact]
    public void J43_ScaledContentSizeFitterKeepsTheScaledLayoutSizeOverRebuilds()
    {
        var panel = new GameObject("Panel", typeof(RectTransform));
        panel.AddComponent<Label>();
        var fitter = panel.AddComponent<ScaledContentSizeFitter>();
        fitter.horizontalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
        fitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.MinSize;
        // The horizontal fit uses preferred width 100 × scale 0.5 = 50. The vertical fit uses
        // minimum height 10 × scale 2 = 20. Two rounds of layout check that the result does not
        // compound.
        panel.transform.localScale = new Vector3(0.5f, 2, 1);

        for (int i = 0; i < 2; i++)
        {
            fitter.SetLayoutHorizontal();
            fitter.SetLayoutVertical();
        }

        Assert.Equal(new Vector2(50, 20), ((RectTransform)panel.transform).sizeDelta);
    }

    [Fact]
    public void ProjectileManagerAdvancesLaunchedProjectilesEachFrameUntilTheyEnd()
    {
        new GameObject("Projectiles").AddComponent<ProjectileManager>();
        var progress = new List<float>();
        bool ended = false;
        ProjectileManager.Launch(new Projectile(0.5f, 60f, progress.Add, () => ended = true));

        // After 0.25 s, the last reported progress must lie between 0.45 and 0.55, and the end
        // callback must not yet have run. By 0.55 s in all, it must have run.
        Host.RunFor(0.25f);
        Assert.False(ended);
        Assert.InRange(progress[^1], 0.45f, 0.55f);

        Host.RunFor(0.3f);
        Assert.True(ended);
    }

    class Waiter : MonoBehaviour
    {
        public bool Done;

        public IEnumerator Wait(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Done = true;
        }
    }

    [Fact]
    public void WaitForSecondsCountsScaledTimeOverFrames()
    {
        var waiter = new GameObject("w").AddComponent<Waiter>();
        waiter.StartCoroutine(waiter.Wait(0.5f));

        // 0.4 s counts toward the 0.5 s wait. A second at timeScale 0 adds nothing. Another 0.2 s
        // brings the scaled total to 0.6 s, past the wait.
        Host.RunFor(0.4f);
        Time.timeScale = 0;
        Host.RunFor(1f);
        Assert.False(waiter.Done);

        Time.timeScale = 1;
        Host.RunFor(0.2f);
        Assert.True(waiter.Done);
    }

    [Fact]
    public void VariableStorageRoundTripsThroughJsonUtility()
    {
        var storage = new VariableStorage();
        storage.SetValue("Name", new Yarn.Value("Ann"));
        storage.SetValue("Score", new Yarn.Value(3));

        // The copy is built only from the JSON, so its values must come through serialization. The
        // test also expects the copy's SerializedVariableCount to be 0 after loading.
        var copy = JsonUtility.FromJson<VariableStorage>(JsonUtility.ToJson(storage));

        Assert.Equal("Ann", copy.GetValue("Name").AsString);
        Assert.Equal(3f, copy.GetValue("Score").AsNumber);
        Assert.Equal(0, copy.SerializedVariableCount);
    }

    [Fact]
    public void InstantiatePointsReferencesInsideTheCopyAtTheCopies()
    {
        var prefab = Host.CreatePrefab("Holder");
        var child = prefab.AddComponent<PrefabChild>();
        // Inner sits inside the prefab's hierarchy and Outside does not. The copy's PrefabInstance
        // must point at the copy's own inner child, while ChildPrefab keeps the same object.
        child.PrefabInstance = new GameObject("Inner");
        child.PrefabInstance.transform.parent = prefab.transform;
        child.ChildPrefab = Host.CreatePrefab("Outside");

        PrefabChild copy = Object.Instantiate(child);

        Assert.Equal("Holder(Clone)", copy.name);
        Assert.Equal(copy.transform, copy.PrefabInstance.transform.parent);
        Assert.Same(child.ChildPrefab, copy.ChildPrefab);
    }

    [Fact]
    public void LoadSceneReplacesSceneObjectsButKeepsDontDestroyOnLoad()
    {
        // Each registered builder makes that scene's objects, and Host.Start("A") enters scene A.
        Host.RegisterScene("A", () => new GameObject("InA"));
        Host.RegisterScene("B", () => new GameObject("InB"));
        Host.Start("A");
        var kept = new GameObject("Kept");
        Object.DontDestroyOnLoad(kept);

        // The load is done by the next line. A's objects are gone, B's object belongs to scene B,
        // and the DontDestroyOnLoad object still exists.
        SceneManager.LoadScene("B");

        Assert.Null(GameObject.Find("InA"));
        Assert.Equal("B", GameObject.Find("InB").scene.name);
        Assert.True(kept);
    }
}
