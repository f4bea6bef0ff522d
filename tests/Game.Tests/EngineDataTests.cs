using System;
using System.IO;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The engine's data rules that jobs rest on, driven through the game's classes.</summary>
public class EngineDataTests
{
    public EngineDataTests()
    {
        Host.Reset();
        Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "engine-data-tests-" + Guid.NewGuid().ToString("N"));
    }

    [Fact]
    public void SaveThumbnailSurvivesPngAndBase64()
    {
        // The background colour fixes the expected pixel. 0.5·255 = 127.5 rounds to 0x80 and
        // 0.25·255 = 63.75 rounds to 0x40, hence FF8040FF.
        var camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = new Color(1f, 0.5f, 0.25f, 1f);
        var holder = new GameObject("Saves");
        holder.SetActive(false);
        SaveGameManager.Instance = holder.AddComponent<SaveGameManager>();
        // The render texture's 53 × 30 size is what the decoded PNG must keep.
        SaveGameManager.Instance.ThumbnailTexture = new RenderTexture(53, 30, 24);

        Texture2D thumbnail = SaveGameManager.GenerateThumbnail();
        var loaded = new Texture2D(1, 1);
        Assert.True(loaded.LoadImage(Convert.FromBase64String(Convert.ToBase64String(thumbnail.EncodeToPNG()))));

        Assert.Equal((53, 30), (loaded.width, loaded.height));
        Assert.Equal("FF8040FF", ColorUtility.ToHtmlStringRGBA(loaded.GetPixels()[0]));
        // The camera must be left with no target texture once the thumbnail is taken.
        Assert.Null(camera.targetTexture);
    }

    [Fact]
    public void PlayerPrefsKeepYarnValuesAndTheirTypesInTheirFile()
    {
        PlayerPrefsManager.Set("Gold", new Yarn.Value(5));
        PlayerPrefsManager.Set("Nick", new Yarn.Value("Al"));
        PlayerPrefsManager.Set("Met", new Yarn.Value(true));
        // Pointing the data path at another folder makes "Gold" read as Null, which shows the
        // values live in a file under the path. Going back restores them, and the Bool type is
        // kept.
        string folder = Host.PersistentDataPath;
        Host.PersistentDataPath = folder + "-other";
        Assert.Equal(Yarn.Value.Type.Null, PlayerPrefsManager.Get("Gold").type);

        Host.PersistentDataPath = folder;
        Assert.Equal(5f, PlayerPrefsManager.Get("Gold").AsNumber);
        Assert.Equal("Al", PlayerPrefsManager.Get("Nick").AsString);
        Assert.Equal(Yarn.Value.Type.Bool, PlayerPrefsManager.Get("Met").type);
    }

    [Fact]
    public void ResetTriggersClearsOnlyTriggerParameters()
    {
        var animator = new GameObject("Character").AddComponent<Animator>();
        // One trigger and one bool are set, so the test can tell that only the trigger is cleared.
        animator.SetTrigger("happy");
        animator.SetBool("AutoChange", true);

        ScriptableObject.CreateInstance<ResetTriggers>().OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);

        Assert.False(animator.GetBool("happy"));
        Assert.True(animator.GetBool("AutoChange"));
    }

    [Fact]
    public void SavedPersistentListenerReceivesTheEventArgumentThroughAPropertySetter()
    {
        var root = new GameObject("Root");
        var utility = root.AddComponent<UnityEventUtility>();
        var sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
        sprite.transform.SetParent(root.transform);
        var invert = root.AddComponent<InvertBoolUnityEvent>();
        // Overwrites the event with one persistent call to the utility's SetSpriteEnabledRecursive
        // property setter. Mode 0 is EventDefined, so the event's own argument is passed.
        // Inverting true gives false, which disables the child sprite.
        JsonUtility.FromJsonOverwrite(@"{""InvertedEvent"": {""m_PersistentCalls"": {""m_Calls"": [{""m_Target"": {""instanceID"": "
            + utility.GetInstanceID() + @"}, ""m_MethodName"": ""set_SetSpriteEnabledRecursive"", ""m_Mode"": 0}]}}}", invert);

        invert.Invoke(true);
        Assert.False(sprite.enabled);

        // The copy's call must target the copy's utility. Invoking false enables only the copied
        // sprite, and the original stays disabled.
        GameObject copy = Object.Instantiate(root);
        copy.GetComponent<InvertBoolUnityEvent>().Invoke(false);
        Assert.True(copy.GetComponentInChildren<SpriteRenderer>().enabled);
        Assert.False(sprite.enabled);
    }

    [Fact]
    public void ScriptColoursParseHexAndNames()
    {
        // Alpha 0x80 is 128/255 = 0.5019608. "#369" doubles each digit to 33, 66 and 99, that is
        // 0.2, 0.4 and 0.6. Orange is 255, 165, 0. Text without "#" gives null.
        Assert.Equal(new Color(1f, 0f, 0f, 0.5019608f), ParamaterParser.AsColor("#FF000080"));
        Assert.Equal(new Color(0.2f, 0.4f, 0.6f), ParamaterParser.AsColor("#369"));
        Assert.Equal(new Color(1f, 0.64705884f, 0f), ParamaterParser.AsColor("orange"));
        Assert.Null(ParamaterParser.AsColor("FF0000"));
    }
}
