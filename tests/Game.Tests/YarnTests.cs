/*
 * Tests DialogueManager running Yarn scripts. The constructor wires storage and manager on an
 * inactive object, activates it, runs two frames and clears global variables. It then subscribes
 * to the line, command and option events, which log "L:", "C:" and "O:" entries in order. Run
 * wraps a node body together with a second node, starts it and advances a given number of steps.
 * Tests compare the log and read variables back from VariableStorage.
 */
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

public class YarnTests
{
    private readonly DialogueManager Manager;
    private readonly List<string> Results = new List<string>();
    /// <summary>
    /// Holds the latest option set so a test can pick an answer through SetResult.
    /// </summary>
    private Yarn.Dialogue.OptionSetResult Options;

    /// <summary>A running DialogueManager with its storage; results are logged as "L:"/"C:"/"O:".</summary>
    public YarnTests()
    {
        Host.Reset();
        Host.Start();
        Assets.Register("Resources/ScriptableObjects/AssetManager", ScriptableObject.CreateInstance<AssetManager>());
        var go = new GameObject("Dialogue");
        // Kept inactive while the storage is attached and linked, so the manager already has it
        // when activation runs its startup.
        go.SetActive(false);
        var storage = go.AddComponent<VariableStorageManager>();
        Manager = go.AddComponent<DialogueManager>();
        Manager.VariableStorageObject = storage;
        go.SetActive(true);
        Host.Frames(2);
        // Cleared after startup so each test starts without variables left by setup.
        WorldManager.Instance.GlobalVariables.Clear();
        go.Connect("LineResult", d => Results.Add("L:" + (d as StringEvent)));
        go.Connect("CommandResult", d => Results.Add("C:" + ((CommandEventData)d).CommandText));
        go.Connect("PickOptionResult", d =>
        {
            Options = (d as EventData<Yarn.Dialogue.OptionSetResult>).Value;
            // Options whose condition failed are null and join as empty text, which gives a
            // leading ";" when the first option is hidden.
            Results.Add("O:" + string.Join(";", Options.options.options));
        });
    }

    private void Run(string body, int steps)
    {
        // The extra "Other" node gives visited("Other") and jumps a real target.
        Manager.AddScript("title: Test\nposition: 0,0\n---\n" + body + "\n===\ntitle: Other\n---\nElsewhere\n===");
        Manager.StartDialogue("Test");
        // StartDialogue delivers the first line itself, so steps 1 makes no extra calls and steps
        // 2 makes one RunNextLine call.
        for (int i = 1; i < steps; i++)
        {
            Manager.RunNextLine();
        }
    }

    private static Yarn.Value Var(string name) => VariableStorage.GetVariable(name);

    [Fact]
    public void SetAndIfChooseTheLineShownWithItsExpressionTag()
    {
        // With $Mood at 3 the first test fails, and the elseif holds because Other is unvisited;
        // <$Mood/> becomes "3" and the #mood tag is dropped, giving "Calm 3".
        Run("<<set $Mood to 3>>\n<<if $Mood > 5>>\nHappy\n<<elseif $Mood is 3 and not visited(\"Other\")>>\nCalm <$Mood/> #mood\n<<else>>\nSad\n<<endif>>", 1);

        Assert.Equal(new[] { "L:Calm 3" }, Results);
        Assert.Equal(3, Var("$Mood").AsNumber);
    }

    [Fact]
    public void CommandsAreDispatchedWithTheirText()
    {
        Run("<<move MK left speed=2>>\nDone", 2);

        Assert.Equal(new[] { "C:move MK left speed=2", "L:Done" }, Results);
    }

    [Fact]
    public void J05_AHashInsideACommandIsPartOfItWhileALineHashtagIsDropped()
    {
        // A "#" inside a command stays part of its text, while a trailing line hashtag is removed.
        Run("<<setColor AJ #00FF00>>\nDone #mood", 2);

        Assert.Equal(new[] { "C:setColor AJ #00FF00", "L:Done" }, Results);
    }

    [Fact]
    public void PickedOptionRunsItsBranchAndFailedConditionsLeaveNulls()
    {
        // $Brave is false, so slot 0 is null; "| Label: Leave" is still part of the second
        // option's text. SetResult(1) picks it, and two more steps give its line and "After".
        Run("<<set $Brave to false>>\n-> Fight <<if $Brave>>\n    Ouch\n-> Go home | Label: Leave\n    Home again\nAfter", 1);
        Options.SetResult(1);
        Manager.RunNextLine();
        Manager.RunNextLine();

        Assert.Equal(new[] { "O:;Go home | Label: Leave", "L:Home again", "L:After" }, Results);
        Assert.Null(Options.options.options[0]);
    }

    [Fact]
    public void J06_LibraryFunctionsWriteThroughBareVariableArguments()
    {
        // Max gives 7; ClampUnder receives $N bare and writes 5 back into it; Cat then gives
        // "N=5".
        Run("<<set $N to Max(2, 7, 4)>>\n<<ClampUnder($N, 5)>>\n<<set $S to Cat(\"N=\", $N)>>", 1);

        Assert.Equal(5, Var("$N").AsNumber);
        Assert.Equal("N=5", Var("$S").AsString);
    }

    [Fact]
    public void J06_ArrayRemoveFromTakesTheFirstMatchAndAnEmptyArrayHasNoRandomPick()
    {
        // Only the first "Rose" is removed, leaving Tea, Rose; YarnArraySize with 0 creates
        // "Empty" with no elements, so a random pick from it is Null.
        Run("<<YarnArray(\"Gifts\", \"Rose\", \"Tea\", \"Rose\")>>\n<<ArrayRemoveFrom(\"Gifts\", \"Rose\")>>\n<<YarnArraySize(\"Empty\", 0)>>", 1);

        Assert.Equal(new List<string> { "Tea", "Rose" }, YarnArrayStorage.GetYarnArrayFromName("Gifts").ConvertAll(v => v.AsString));
        Assert.Equal(Yarn.Value.Type.Null, Manager.ExecuteStatement("ArrayRandomFrom(\"Empty\")").type);
    }

    [Fact]
    public void ExpressionsFollowPrecedenceAndValueRules()
    {
        // (1+2)*3 is 9; "a"+1 concatenates to "a1"; -4 % 3 keeps the dividend's sign and gives -1;
        // an unset variable equals null.
        Assert.True(Manager.ExecuteStatement(" (1 + 2) * 3 >= 9 && \"a\" + 1 == \"a1\" && -4 % 3 == -1 && $Missing == null").AsBool);
    }

    [Fact]
    public void TextThatIsNoExpressionThrowsInvalidOperation()
    {
        Assert.Throws<InvalidOperationException>(() => Manager.ExecuteStatement("sp"));
    }

    [Fact]
    public void ExecutedNodeSendsCommandsAndLeavesTheRunningNodeInPlace()
    {
        Run("First\nSecond", 1);
        Manager.AddScript("title: Setup_MK\n---\n<<set $Ready to true>>\nSkipped line\n<<place MK>>\n===");

        // The executed node sets $Ready, skips its line and sends its command, while the running
        // node stays at "Test", so the next step continues with "Second".
        Manager.ExecuteExistingNode("Setup_MK");
        Manager.RunNextLine();

        Assert.Equal(new[] { "L:First", "C:place MK", "L:Second" }, Results);
        Assert.True(Var("$Ready").AsBool);
        Assert.Equal("Test", Manager.Dialogue.currentNode);
    }

    [Fact]
    public void LoadResumesAtTheLineCurrentWhenSaved()
    {
        // Two steps stop on "Two" with $Count at 1, and the save is taken there. The next step
        // shows "Three" with $Count at 2.
        Run("One\n<<set $Count to 1>>\nTwo\n<<set $Count to $Count + 1>>\nThree", 2);
        var json = Manager.Dialogue.Save();
        Manager.RunNextLine();
        Results.Clear();

        // Loading re-emits "Two", and the next step gives "Three". Variables are not rolled back,
        // so the increment runs again and $Count ends at 3.
        Manager.LoadDialogue(json);
        Manager.RunNextLine();

        Assert.Equal("Test", Manager.Dialogue.currentNode);
        Assert.Equal(new[] { "L:Two", "L:Three" }, Results);
        Assert.Equal(3, Var("$Count").AsNumber);
    }
}
