/*
 * Tests several game types inside a scripted host: Yarn array storage surviving JsonUtility and
 * lookup by holder name, saved animation triggers restored to objects by hierarchy path, yes/no
 * confirmation popups answered by click or by the Enter key, list end helpers, and JSON output for
 * a mail request. Tests that build scene objects first call Host.Reset and then Host.Start, so
 * each one starts from an empty host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TypesTests
{
    [Fact]
    public void YarnArraysSurviveJsonUtilityAndAreFoundByHolderName()
    {
        var storage = new YarnArrayStorage();
        storage.SetArray("Gifts", new List<Yarn.Value> { new Yarn.Value("Rose"), new Yarn.Value(3) });

        // The assertions read only from this round-tripped copy, so the mixed string and number
        // array must survive JsonUtility serialization.
        var copy = JsonUtility.FromJson<YarnArrayStorage>(JsonUtility.ToJson(storage));
        // Registering the copy under "TT" is what lets the "$TT.Gifts" name below resolve: the
        // holder name comes after "$" and the array name after the dot.
        VariableStorageManager.RegisterYarnArrayHolder("TT", copy);

        var gifts = YarnArrayStorage.GetYarnArrayFromName("$TT.Gifts");
        Assert.Equal("Rose", gifts[0].AsString);
        Assert.Equal(3, gifts[1].AsNumber);
        // An unknown array under a known holder yields null rather than throwing.
        Assert.Null(YarnArrayStorage.GetYarnArrayFromName("$TT.Missing"));
    }

    [Fact]
    public void SavedAnimationTriggersReturnToTheObjectsAtTheSamePath()
    {
        Host.Reset();
        Host.Start();
        // Both doors are named "Door" and differ only by their room parent, so matching has to go
        // by the full path.
        SaveAnimationTrigger Make(string room)
        {
            var door = new GameObject("Door");
            door.transform.SetParent(new GameObject(room).transform);
            door.AddComponent<Animator>();
            return door.AddComponent<SaveAnimationTrigger>();
        }
        Make("Hall").SetTrigger("Open");
        Make("Lab").SetTrigger("Shut");
        var saved = SerializedBehaviour<SaveAnimationTrigger>.GetSerializedObjects();

        // After the reset the rooms are rebuilt in the opposite order, Lab first, so restoring
        // cannot depend on creation order.
        Host.Reset();
        var lab = Make("Lab").GetComponent<Animator>();
        var hall = Make("Hall").GetComponent<Animator>();
        SerializedBehaviour<SaveAnimationTrigger>.DeserializeObjects(saved);

        Assert.True(hall.GetBool("Open"));
        // Confirms that Lab's trigger did not also land on Hall's animator.
        Assert.False(hall.GetBool("Shut"));
        Assert.True(lab.GetBool("Shut"));
    }

    [Fact]
    public void J16_PressingAConfirmationButtonRunsItsActionAndClosesThePopup()
    {
        Host.Reset();
        Host.Start();
        var globals = ScriptableObject.CreateInstance<GameGlobals>();
        TestScene.Popups(globals);
        // The spawn call below takes no globals argument, so the globals are registered under this
        // path beforehand.
        Assets.Register("Resources/ScriptableObjects/GameGlobals", globals);

        bool yes = false;
        var popup = GameGlobals.SpawnYesNoConfirmation("Quit?", () => yes = true);
        // Buttons are expected in Yes, No order.
        Assert.Equal(new[] { "Yes", "No" }, popup.ChildButtons.Select(b => b.TitleText));
        // The button's object name is ButtonNamePrefix followed by its title.
        Host.Click(popup.ChildButtons.Single(b => b.name == ButtonObject.ButtonNamePrefix + "Yes").gameObject);
        Host.Frame();

        Assert.True(yes);
        // Uses UnityEngine.Object equality, under which a destroyed object compares equal to null,
        // so this checks that the popup was closed during the frame.
        Assert.True(popup == null);
    }

    [Fact]
    public void J16_EnterSelectsTheYesButtonAndTheEventSystemPressesIt()
    {
        Host.Reset();
        Host.Start();
        var globals = ScriptableObject.CreateInstance<GameGlobals>();
        TestScene.Popups(globals);
        Assets.Register("Resources/ScriptableObjects/GameGlobals", globals);
        // The test expects this EventSystem to turn Enter into a press of the selected Yes button.
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        bool yes = false;
        GameGlobals.SpawnYesNoConfirmation("Quit?", () => yes = true);

        Host.PressKey(KeyCode.Return);
        Host.Frame();

        Assert.True(yes);
    }

    [Fact]
    public void ListEndsAreReadAndPopped()
    {
        var pages = new List<string> { "first", "middle", "last" };

        // Front and Back only read the ends; PopBack removes the last element.
        Assert.Equal("first", pages.Front());
        Assert.Equal("last", pages.Back());
        pages.PopBack();
        Assert.Equal(new[] { "first", "middle" }, pages);
    }

    [Fact]
    public void JsonParserWritesPublicFieldsThatParseBack()
    {
        // The strings include quotes, a newline, a tab, a backslash and U+0001, so escaping must
        // produce JSON that System.Text.Json can parse back.
        var request = new FeedbackForm.SendgridRequest
        {
            personalizations = new[] { new FeedbackForm.MailRequest { to = new[] { new FeedbackForm.MailInfo { email = "dev@example.com" } } } },
            subject = "Say \"hi\"",
            content = new[] { new FeedbackForm.ContentInfo { type = "text/plain", value = "line 1\nline 2\t\\ \u0001" } },
            attachments = new FeedbackForm.AttachmentInfo[1],
        };
        request.from.name = "Game";

        using var doc = JsonDocument.Parse(Json.JsonParser.Serialize(request, true));
        var root = doc.RootElement;

        var to = root.GetProperty("personalizations")[0].GetProperty("to")[0];
        Assert.Equal("dev@example.com", to.GetProperty("email").GetString());
        // The unset name field must be written as JSON null; GetProperty would throw if it were
        // left out.
        Assert.Equal(JsonValueKind.Null, to.GetProperty("name").ValueKind);
        Assert.Equal("Game", root.GetProperty("from").GetProperty("name").GetString());
        Assert.Equal(request.subject, root.GetProperty("subject").GetString());
        Assert.Equal(request.content[0].value, root.GetProperty("content")[0].GetProperty("value").GetString());
        // The single default attachment element is expected as an object whose filename is null.
        Assert.Equal(JsonValueKind.Null, root.GetProperty("attachments")[0].GetProperty("filename").ValueKind);
    }
}
