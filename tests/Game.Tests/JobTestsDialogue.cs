/*
 * Runs the dialogue features through the TestScene helpers. Begin sets up the scene, Dialogue
 * loads nodes built with Node, Character and VariableStorage seed characters and variables, and
 * Manager, TextBox and Var expose the running dialogue. Lines are typed out over simulated time,
 * so tests advance with Host.RunFor and press keys or click between steps. Record logs event names
 * into a shared list, so the order of dialogue, node, line and option events can be asserted.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

/// <summary>The dialogue jobs (J1-J8), each started as the game starts it.</summary>
public class JobTestsDialogue
{
    readonly List<string> events = new List<string>();

    public JobTestsDialogue()
    {
        Begin();
    }

    void Record(GameObject target, params string[] names)
    {
        foreach (string name in names)
        {
            // A StringEvent payload adds a colon and its text, so NodeStarted with "Start" is
            // logged as "NodeStarted:Start". Any other data adds nothing.
            target.Connect(name, d => events.Add(name + (d is StringEvent s ? ":" + s : "")));
        }
    }

    [Fact]
    public void J01_StartDialogueTypesTheLinesAndSpaceAdvances()
    {
        Dialogue(Node("Start", "Hi there.\nBye"));
        Record(Game.GameSession, "DialogueStarted", "LineStarted", "DialogueClosed");
        Record(Manager.gameObject, "NodeStarted");

        Game.GameSession.DispatchEvent("StartDialogue", new StringEvent("Start"));
        // After 0.1 s the whole first line is set but only 1 to 3 characters are visible. After
        // another second, all 9 characters of "Hi there." are visible.
        Host.RunFor(0.1f);
        Assert.Equal("Hi there.", TextBox.TextComp.text);
        Assert.InRange(TextBox.TextComp.maxVisibleCharacters, 1, 3);
        Assert.True(Manager.IsDialogueRunning);
        Host.RunFor(1f);
        Assert.Equal(9, TextBox.TextComp.maxVisibleCharacters);

        // The first Space moves on to "Bye". The second, pressed on the last line, ends the
        // dialogue and fires DialogueClosed.
        Host.PressKey(KeyCode.Space);
        Host.RunFor(1f);
        Assert.Equal("Bye", TextBox.TextComp.text);
        Host.PressKey(KeyCode.Space);
        Host.Frame();

        Assert.Equal(new[] { "DialogueStarted", "NodeStarted:Start", "LineStarted", "LineStarted", "DialogueClosed" }, events);
        Assert.False(Manager.IsDialogueRunning);
    }

    /// <summary>The option picker of the dialogue, with its button prefab.</summary>
    static OptionPicker Picker()
    {
        GameObject prefab = Host.CreatePrefab("Option");
        prefab.AddComponent<Button>();
        prefab.AddComponent<TextMeshProUGUI>();
        return Make<OptionPicker>(p =>
        {
            p.gameObject.AddComponent<VerticalLayoutGroup>();
            // The picker is wired to the dialogue manager through its serialized field and uses
            // the text timing settings, which decide when the buttons appear.
            p.Set("_DialogueManager", Manager.gameObject);
            p.OptionButtonPrefab = prefab.GetComponent<Button>();
            p.Settings = TextTiming;
        });
    }

    [Fact]
    public void J02_OptionButtonsAppearAfterTheDelayAndAClickPicksTheChoice()
    {
        // Tea has a label and a set command, Coffee is disabled by DisableIf, and Juice is hidden
        // by HideIf. Each button's text is the option followed by a space.
        Dialogue(Node("Start", "-> Tea | Label: warm\n    <<set $Drink to \"tea\">>\n-> Coffee | DisableIf: true\n-> Juice | HideIf: true\nDone"));
        OptionPicker picker = Picker();
        Record(picker.gameObject, "OptionPicked");

        Manager.StartDialogue("Start");
        // No buttons exist at 0.4 s. They do exist by 0.6 s.
        Host.RunFor(0.4f);
        Assert.Empty(picker.GetComponentsInChildren<Button>(true));
        Host.RunFor(0.2f);
        Button[] buttons = picker.GetComponentsInChildren<Button>(true);
        Assert.Equal(new[] { "Tea ", "Coffee ", "Juice " }, buttons.Select(b => b.GetComponent<TMP_Text>().text));
        Assert.Equal(new[] { true, false, true }, buttons.Select(b => b.interactable));
        Assert.Equal(new[] { true, true, false }, buttons.Select(b => b.gameObject.activeSelf));

        // Clicking Tea raises OptionPicked, stores its label in $Temp.ChoiceLabel, runs its set
        // command, goes on to "Done" and removes every button.
        Host.Click(buttons[0].gameObject);
        Host.RunFor(0.5f);

        Assert.Equal(new[] { "OptionPicked" }, events);
        Assert.Equal("warm", Var("$Temp.ChoiceLabel").AsString);
        Assert.Equal("tea", Var("$Drink").AsString);
        Assert.Equal("Done", TextBox.TextComp.text);
        Assert.Empty(picker.GetComponentsInChildren<Button>(true));
    }

    [Fact]
    public void J02_NumberKeyIsAClickOnThatShownButton()
    {
        // <<if false>> leaves Cake out, so key 1 selects Tea, the first shown option. Key 7
        // matches no option and changes nothing.
        Dialogue(Node("Start", "-> Cake <<if false>>\n-> Tea | Label: warm\n    <<set $Drink to \"tea\">>\n-> Coffee\nDone"));
        Picker();
        Manager.StartDialogue("Start");
        Host.RunFor(0.6f);

        Host.PressKey(KeyCode.Alpha7);
        Host.Frame();
        Host.PressKey(KeyCode.Alpha1);
        Host.RunFor(0.5f);

        Assert.Equal("warm", Var("$Temp.ChoiceLabel").AsString);
        Assert.Equal("tea", Var("$Drink").AsString);
        Assert.Equal("Done", TextBox.TextComp.text);
    }

    [Fact]
    public void J02_EndDialogueDuringTheOptionsDelayShowsNoButtons()
    {
        Dialogue(Node("Start", "-> Tea\n-> Coffee\nDone"));
        OptionPicker picker = Picker();
        Manager.StartDialogue("Start");
        Host.RunFor(0.2f);

        // Ending the dialogue at 0.2 s, inside the options delay, means no buttons are ever
        // created, even once the delay has passed.
        Game.GameSession.DispatchEvent("EndDialogue");
        Host.RunFor(0.5f);

        Assert.Empty(picker.GetComponentsInChildren<Button>(true));
    }

    [Fact]
    public void J03_PreprocessingExpandsNameTagsExpressionsAndKeepsStandardTags()
    {
        Dialogue();
        Character("TA", "Tia", "Ash").NameColor = Color.blue;
        // TA is Tia Ash with a blue name colour and is the current character. $Gold is 5.
        VariableStorage.SetVariable("$CurrentCharacter", new Yarn.Value("TA"));
        VariableStorage.SetVariable("$Gold", new Yarn.Value(5));

        string text = TextPreprocesser.PreprocessText("<TA_F+TA_L>: <b><$Gold + 2/></b> for <CC_First>!<br>");

        // TA_F+TA_L becomes the full name and CC_First the current character's first name, both
        // coloured. <$Gold + 2/> evaluates to 7, <b> is kept, and <br> becomes a newline wrapped
        // in a transparent colour tag.
        Assert.Equal("<color=#0000FFFF>Tia Ash</color>: <b>7</b> for <color=#0000FFFF>Tia</color>!<color=#00000000>\n</color>", text);
    }

    [Fact]
    public void J04_PageUpShowsTheEarlierPageAndNextPageReturnsToTheLatest()
    {
        Dialogue(Node("Start", "One\nTwo"));
        Manager.StartDialogue("Start");
        Host.RunFor(1f);
        Host.PressKey(KeyCode.Space);
        Host.RunFor(1f);

        // PageUp on "Two" shows "One" and marks the view as history. Space then returns to the
        // latest page instead of advancing, so the dialogue keeps running.
        Host.PressKey(KeyCode.PageUp);
        Host.Frame();
        Assert.Equal("One", TextBox.TextComp.text);
        Assert.True(WaybackMachine.Instance.IsInHistory);
        Host.PressKey(KeyCode.Space);
        Host.Frame();

        Assert.Equal("Two", TextBox.TextComp.text);
        Assert.False(WaybackMachine.Instance.IsInHistory);
        Assert.True(Manager.IsDialogueRunning);
    }

    [Fact]
    public void J05_ADelayableCommandWaitsForTheNextLineWhileOthersRunAtOnce()
    {
        // screenShake is held back until the next line starts, while dispatchEvent runs at once.
        // So Boom is logged before the intensity-2 shake that comes with "Two".
        Dialogue(Node("Start", "One\n<<screenShake intensity=2>>\n<<dispatchEvent Boom>>\nTwo"));
        Game.GameSession.Connect("ScreenShake", d => events.Add("shake " + ((ShakeOnEvent.ShakeEvent)d).Intensity));
        Record(Game.GameSession, "Boom");
        Manager.StartDialogue("Start");
        Host.RunFor(1f);

        Host.PressKey(KeyCode.Space);
        Host.RunFor(1f);

        Assert.Equal(new[] { "Boom", "shake 2" }, events);
        Assert.Equal("Two", TextBox.TextComp.text);
    }

    [Fact]
    public void J07_SetOnYarnGoesToTheHolderNamedByThePrefix()
    {
        // An unprefixed variable goes to the world's globals, a $VA. prefix to character VA, and
        // $CC. to the character named in $CurrentCharacter. The local variables also serialize to
        // JSON under their names.
        Dialogue(Node("Start", "<<set $Mood to 2>>\n<<set $VA.Mood to 3>>\n<<set $CurrentCharacter to \"VA\">>\n<<set $CC.Gift to \"rose\">>"));
        CharacterSettings va = Character("VA", "Val");

        Manager.StartDialogue("Start");

        Assert.Equal(2, WorldManager.Instance.GlobalVariables.GetValue("Mood").AsNumber);
        Assert.Equal(3, va.LocalVariables.GetValue("Mood").AsNumber);
        Assert.Equal("rose", va.LocalVariables.GetValue("Gift").AsString);
        Assert.Contains("\"Gift\"", JsonUtility.ToJson(va));
    }

    [Fact]
    public void J07_AnUnknownHolderReadsAsMissingAndTheDialogueGoesOn()
    {
        // A set on an unknown holder is dropped and reading it back gives null. The dialogue goes
        // on into the if block.
        Dialogue(Node("Start", "<<set $Nobody.Mood to 2>>\n<<if $Nobody.Mood == null>>\nStill here\n<<endif>>"));

        Manager.StartDialogue("Start");
        Host.RunFor(1f);

        Assert.Equal("Still here", TextBox.TextComp.text);
    }

    [Fact]
    public void J08_ConditionalEventComparesTheStoredVariableWithTheValue()
    {
        var check = On<DispatchYarnConditionalEventOnEvent>("Check", c =>
        {
            c.Value = new Yarn.Value(3);
            c.Comparison = YarnComparison.ComparisonType.LessThan;
            c.VariableName = "$Score";
        });
        Record(check.gameObject, "ConditionTrue", "ConditionFalse");

        // The check is whether $Score is less than 3: a stored 5 gives ConditionFalse and a stored
        // 2 gives ConditionTrue.
        VariableStorage.SetVariable("$Score", new Yarn.Value(5));
        check.gameObject.DispatchEvent("Check");
        VariableStorage.SetVariable("$Score", new Yarn.Value(2));
        check.gameObject.DispatchEvent("Check");

        Assert.Equal(new[] { "ConditionFalse", "ConditionTrue" }, events);
    }
}
