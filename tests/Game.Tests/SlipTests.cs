using System.Collections.Generic;
using System.IO;
using StandIn;
using TMPro;
using UEAT;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>
/// Rules the jobs rest on that were broken by slips in the first commit.
/// </summary>
public class SlipTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from a reset host with both
    /// assets registered.
    /// </summary>
    public SlipTests()
    {
        Host.Reset();
        // A fresh folder per test keeps saves written by one test from being listed in another.
        Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "slip-tests-" + System.Guid.NewGuid().ToString("N"));
        Assets.Register("Resources/ScriptableObjects/GameGlobals", ScriptableObject.CreateInstance<GameGlobals>());
        Assets.Register("Resources/ScriptableObjects/InventoryManager", ScriptableObject.CreateInstance<InventoryManager>());
    }

    /// <summary>
    /// Raises the same event a dialogue command raises, so handlers run as they would in play.
    /// </summary>
    static void RunCommand(string text)
    {
        DialogueManager.Instance.gameObject.DispatchEvent("CommandResult", new CommandEventData(text));
    }

    [Fact]
    public void ASaveReachesTheDiskAndIsListedAndLoadedAfterARestart()
    {
        TestScene.SaveSources();

        SaveGameManager.SaveGame("slot", null, isAutosave: true);

        Assert.True(File.Exists(Path.Combine(Host.PersistentDataPath, "Saves", "slot.pone")));
        // The reset stands in for a restart: only GameGlobals and a new SaveGameManager come back,
        // so the save can only be found by reading the disk.
        Host.Reset();
        Assets.Register("Resources/ScriptableObjects/GameGlobals", ScriptableObject.CreateInstance<GameGlobals>());
        new GameObject("SaveGameManager").AddComponent<SaveGameManager>();
        Assert.True(SaveGameManager.TryGetSaveGame("slot", out var save));
        Assert.True(save.Load());
        Assert.True(save.SaveData.IsAutosave);
    }

    [Fact]
    public void RegisteringACommandAgainReplacesItAndDeregisteringRemovesIt()
    {
        TestScene.SaveSources();
        var calls = new List<string>();
        // Two handlers that log different names, so the log shows which registration ran.
        CommandHandler.Command first = _ => calls.Add("first"), second = _ => calls.Add("second");

        CommandHandler.RegisterCommand("probe", first);
        CommandHandler.RegisterCommand("probe", second);
        RunCommand("probe");
        // Deregistering the replacing handler leaves nothing behind: the second run logs nothing
        // and the log holds a single "second".
        CommandHandler.DeregisterCommand("probe", second);
        RunCommand("probe");

        Assert.Equal(new[] { "second" }, calls);
    }

    [Fact]
    public void J42_MultiEventRoutineRunsOnceAllItsEventsHaveArrived()
    {
        var target = new GameObject("target");
        int runs = 0;
        var routine = MultiEventRoutine.Create(target, new Events[] { "A", "B" }, () => runs++);

        // A second "A" must not count for "B", so nothing runs until "B" arrives.
        target.DispatchEvent("A");
        target.DispatchEvent("A");
        Assert.Equal(0, runs);
        target.DispatchEvent("B");

        Assert.Equal(1, runs);
        Assert.All(routine.RecievedEvents, e => Assert.True(e.EventRecieved));
    }

    [Fact]
    public void J28_UISetterShowsTheSettingOnEnableAndStoresTheControlOnRequest()
    {
        var settings = ScriptableObject.CreateInstance<AudioSettings>();
        settings.MusicVolume = 0.25f;
        var go = new GameObject("VolumeField");
        // Kept inactive so every property is set before activation raises OnEnable.
        go.SetActive(false);
        var field = go.AddComponent<TextMeshProUGUI>();
        var setter = go.AddComponent<UISetter>();
        setter.UIElementProp = UnityPropertyDelegate<string>.FromExpression(field, f => f.text);
        setter.SettingsProp = UnityPropertyDelegate<float>.FromExpression(settings, s => s.MusicVolume);
        setter.AfterElementFromSettings = new UnityEvent();
        setter.AfterSettingsFromElement = new UnityEvent();

        // Activation copies the setting into the field; the setting itself stays 0.25.
        go.SetActive(true);
        Assert.Equal("0.25", field.text);
        Assert.Equal(0.25f, settings.MusicVolume);

        // Editing the field alone changes nothing; the setting follows only on
        // SetSettingsFromElement.
        field.text = "0.75";
        setter.SetSettingsFromElement();
        Assert.Equal(0.75f, settings.MusicVolume);
    }

    [Fact]
    public void SplitWordsCarryTheirOpenTagsAndCloseThemByName()
    {
        // "x < y" holds a bare '<' that is no tag; tags are closed by name, so "<color=#f00>"
        // closes with "</color>".
        string[] words = { "<b>bold", "words</b>", "<color=#f00>red", "x < y</color>", "plain" };

        TagProcesser.FillInSplitTags(words);

        Assert.Equal(new[] { "<b>bold</b>", "<b>words</b>", "<color=#f00>red</color>", "<color=#f00>x < y</color>", "plain" }, words);
    }

    [Fact]
    public void APagePastTheEndReadsTheLastPage()
    {
        var textBox = new GameObject("TextBox").AddComponent<TextBoxProController>();
        textBox.TextComp.text = "one<page>two";

        // Page 5 is past the two pages, so the last page is read: "two" sits at characters 3 to 5
        // once "<page>" is taken out.
        textBox.TextComp.pageToDisplay = 5;

        Assert.Equal(3, textBox.CurrentPage.firstCharacterIndex);
        Assert.Equal(5, textBox.CurrentPage.lastCharacterIndex);
    }
}
