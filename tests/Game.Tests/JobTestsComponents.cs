/*
 * Exercises the small scene components through the TestScene helpers. Begin in the constructor
 * sets up the scene for each test, and Make and On build components through a configuration
 * callback. Record turns named events on a game object into entries in a shared list, so
 * assertions can check the order of dispatches. Simulated time moves only through Host.Frame and
 * Host.RunFor, and input comes from Host.PressKey and Host.Trigger. Timed behaviour is therefore
 * checked once just before and once just after its threshold.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;
using static TestScene;

/// <summary>The jobs of the small scene components (minigame, credits, app, screen, animator, text, physics).</summary>
public class JobTestsComponents
{
    /// <summary>
    /// Event names in arrival order. Only the handlers that Record connects add to it.
    /// </summary>
    readonly List<string> events = new List<string>();

    public JobTestsComponents()
    {
        Begin();
    }

    void Record(GameObject target, params string[] names)
    {
        foreach (string name in names)
        {
            // The handler ignores the event data and logs only the name. foreach gives each
            // handler its own name.
            target.Connect(name, d => events.Add(name));
        }
    }

    [Fact]
    public void J33_AWrongKeyFailsTheArrowAndTheDrainingBarEndsTheQte()
    {
        // A main camera tagged and set up orthographically, with a post-process volume on it. The
        // lab controller is expected to put its profile on that volume while it is enabled and to
        // clear it when disabled.
        var camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 50;
        camera.transform.position = new Vector3(0, 0, -20);
        var volume = camera.gameObject.AddComponent<PostProcessVolume>();
        // The arrow prefab gets a SpriteRenderer as its coloured sprite and is handed to the lab
        // as the prefab to spawn.
        GameObject arrowPrefab = Host.CreatePrefab("Arrow");
        var arrow = arrowPrefab.AddComponent<QTEArrow>();
        arrow.ColoredSprite = arrowPrefab.AddComponent<SpriteRenderer>();
        var slider = new GameObject("Slider", typeof(RectTransform)).AddComponent<MinMaxSlider>();
        var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
        var lab = Make<LabGameController>(l =>
        {
            l.PostProcessProfile = profile;
            l.QTEArrowPrefab = arrow;
            l.ProgressSlider = slider;
            l.Reticle = new GameObject("Reticle");
        });
        Assert.Same(profile, volume.profile);
        // Starting the max handle at 0.2 makes the single drop measurable: after one wrong key it
        // must lie between 0.13 and 0.14.
        slider.MaxHandleValue = 0.2f;
        Record(lab.gameObject, "KeyFailed", "QTEFailure", "QTEFinished");
        Record(Game.GameSession, "ScreenShake");

        lab.gameObject.DispatchEvent("QTEStart");
        // Within 0.6 s of QTEStart, at least one arrow must exist.
        Host.RunFor(0.6f);
        Assert.NotEmpty(Object.FindObjectsOfType<QTEArrow>());
        // The W press counts as a wrong key. ScreenShake on the session comes before KeyFailed on
        // the lab.
        Host.PressKey(KeyCode.W);
        Host.Frame();
        Assert.Equal(new[] { "ScreenShake", "KeyFailed" }, events);
        Assert.InRange(slider.MaxHandleValue, 0.13f, 0.14f);
        // Five more seconds let the bar run out. The QTE then fails, finishes and leaves no arrows
        // behind.
        Host.RunFor(5f);

        Assert.Equal(new[] { "ScreenShake", "KeyFailed", "QTEFailure", "QTEFinished" }, events);
        Assert.Empty(Object.FindObjectsOfType<QTEArrow>());
        // Disabling the controller must remove its profile from the volume again.
        lab.enabled = false;
        Assert.Null(volume.profile);
    }

    /// <summary>An enabled slider in the direction given, with the named fill rects under its fill area.</summary>
    static MinMaxSlider Slider(MinMaxSlider.Direction direction, params string[] fills)
    {
        // The object stays inactive while the direction and the fill rects are set, and is
        // activated only once they are in place.
        var slider = new GameObject("Slider", typeof(RectTransform));
        slider.SetActive(false);
        var area = new GameObject("Fill Area", typeof(RectTransform)).transform;
        area.SetParent(slider.transform);
        // Set assigns a named serialized field and returns the component itself, so calls can be
        // chained.
        MinMaxSlider minMax = slider.AddComponent<MinMaxSlider>().Set("_direction", direction);
        foreach (string fill in fills)
        {
            var rect = new GameObject(fill, typeof(RectTransform)).transform;
            rect.SetParent(area);
            // Each fill name serves as both the child object's name and the slider field that
            // holds its RectTransform.
            minMax.Set(fill, rect);
        }
        slider.SetActive(true);
        return minMax;
    }

    [Fact]
    public void J33_AVerticalSlidersOuterFillsReachItsHandles()
    {
        MinMaxSlider slider = Slider(MinMaxSlider.Direction.BottomToTop, "_minFillRect", "_maxFillRect");

        slider.MinHandleValue = 0.2f;
        slider.MaxHandleValue = 0.7f;

        // GetComponentsInChildren lists the slider's own RectTransform first, then Fill Area, then
        // the fills. Skip(2) therefore leaves the fills in creation order.
        RectTransform[] fills = slider.GetComponentsInChildren<RectTransform>().Skip(2).ToArray();
        // Bottom to top with handles at 0.2 and 0.7: the min fill spans from the bottom up to y
        // 0.2, and the max fill from y 0.7 to the top, both at full width.
        Assert.Equal((Vector2.zero, new Vector2(1, 0.2f)), (fills[0].anchorMin, fills[0].anchorMax));
        Assert.Equal((new Vector2(0, 0.7f), Vector2.one), (fills[1].anchorMin, fills[1].anchorMax));
    }

    [Fact]
    public void J33_AnimatedHandleValuesStayAndMoveTheFill()
    {
        MinMaxSlider slider = Slider(MinMaxSlider.Direction.LeftToRight, "_fillRect");
        slider.MinHandleValue = 0.2f;
        slider.MaxHandleValue = 0.6f;

        // This writes the backing fields directly, as an animation would, and then sends
        // OnDidApplyAnimationProperties, the message Unity sends after animated properties change.
        // The values must stay at 0.4 and 0.8 and move the fill.
        slider.Set("_minHandleValue", 0.4f).Set("_maxHandleValue", 0.8f);
        slider.SendMessage("OnDidApplyAnimationProperties", SendMessageOptions.DontRequireReceiver);

        Assert.Equal((0.4f, 0.8f), (slider.MinHandleValue, slider.MaxHandleValue));
        // Index 2 is the single fill, after the slider and Fill Area. Left to right, it must span
        // x 0.4 to 0.8 at full height.
        RectTransform fill = slider.GetComponentsInChildren<RectTransform>()[2];
        Assert.Equal((new Vector2(0.4f, 0), new Vector2(0.8f, 1)), (fill.anchorMin, fill.anchorMax));
    }

    [Fact]
    public void J34_CreditsListTheNamesAndScrollUpToTheirEnd()
    {
        GameObject namePrefab = Host.CreatePrefab("Name");
        namePrefab.AddComponent<TextMeshProUGUI>();
        var credits = Make<CreditsScript>(c =>
        {
            c.gameObject.AddComponent<RectTransform>();
            c.NamePrefab = namePrefab.GetComponent<TMP_Text>();
            // Builds an inactive RectTransform child of the credits object, so the test can see
            // which parents the credits switch on.
            Transform Parent(string name)
            {
                var parent = new GameObject(name, typeof(RectTransform));
                parent.transform.SetParent(c.transform);
                parent.SetActive(false);
                return parent.transform;
            }
            c.ScholarsParent = Parent("Scholars");
            c.PhilosophersParent = Parent("Philosophers");
            c.NotablePatronsParent = Parent("Patrons");
            // Philosophers gets no names, so after setup only the Scholars and Patrons parents are
            // active.
            c.Scholars.AddRange(new[] { "Ann", "Bo" });
            c.NotablePatrons.Add("Cy");
            c.MoveSpeed = 100;
            c.TargetAnchoredPos = 50;
        });
        Record(credits.gameObject, "EndCredits");
        var rect = (RectTransform)credits.transform;
        Assert.Equal(new[] { "Ann", "Bo" }, credits.ScholarsParent.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        Assert.Equal(new[] { true, false, true }, new[] { credits.ScholarsParent, credits.PhilosophersParent, credits.NotablePatronsParent }.Select(p => p.gameObject.activeSelf));
        // The scroll starts at minus the rect's height.
        Assert.Equal(-rect.rect.height, rect.anchoredPosition.y);

        // With MoveSpeed 100 and target 50, the credits have not arrived after 1.4 s. After 2.4 s
        // they sit exactly at 50, and EndCredits has been sent once.
        Host.RunFor(1.4f);
        Assert.Empty(events);
        Host.RunFor(1f);

        Assert.Equal(50f, rect.anchoredPosition.y);
        Assert.Equal(new[] { "EndCredits" }, events);
    }

    [Fact]
    public void J36_LeavingSetsTheTimeScaleOpensTheUrlAndQuits()
    {
        // Three components on one object listen for "Leave". One dispatch sets the time scale to
        // 0.5, records the URL as opened with Host, and flags the quit.
        var leave = On<SetTimeScaleOnEvent>("Leave", t =>
        {
            t.TimeScale = 0.5f;
            t.gameObject.AddComponent<OpenURLOnEvent>().Set("_ListenEventName", (Events)"Leave").URL = "https://example.com/survey";
            t.gameObject.AddComponent<QuitGameOnEvent>().Set("_ListenEventName", (Events)"Leave");
        });

        leave.gameObject.DispatchEvent("Leave");

        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(new[] { "https://example.com/survey" }, Host.OpenedUrls);
        Assert.True(Host.QuitCalled);
    }

    [Fact]
    public void J37_ScreenEventsFlipFullscreenAndTheCursorAndSetItsTexture()
    {
        var texture = new Texture2D(8, 8);
        var screen = On<ToggleFullscreenOnEvent>("Screen", t =>
        {
            t.gameObject.AddComponent<ToggleCursorVisibilityOnEvent>().Set("_ListenEventName", (Events)"Screen");
            var cursor = t.gameObject.AddComponent<SetCursorTextureOnEvent>().Set("_ListenEventName", (Events)"Screen");
            cursor.CursorTexture = texture;
            cursor.TextureOffset = new Vector2(2, 3);
        });
        // The current fullscreen and cursor-visibility values are captured, so the asserts check a
        // flip and the values can be put back afterwards.
        bool fullScreen = Screen.fullScreen, visible = Cursor.visible;

        screen.gameObject.DispatchEvent("Screen");

        Assert.Equal((!fullScreen, !visible), (Screen.fullScreen, Cursor.visible));
        Assert.Same(texture, Host.CursorTexture);
        Assert.Equal(new Vector2(2, 3), Host.CursorHotspot);
        // Screen and Cursor state is restored, so tests that run later see the values from before.
        Screen.fullScreen = fullScreen;
        Cursor.visible = visible;
    }

    [Fact]
    public void J39_ADelayedTriggerIsSetAfterItsDelayAndThenAnnounced()
    {
        var animator = new GameObject("Door").AddComponent<Animator>();
        var trigger = On<AnimationTriggerOnEvent>("Knock", t =>
        {
            // The trigger component sits on a child of the animator's object.
            t.transform.SetParent(animator.transform);
            t.TriggerName = "Open";
            t.Delay = 0.5f;
            t.DispatchOnFinish = true;
            t.Set("_DispatchEventNames", new Events[] { "Opened" });
        });
        Record(trigger.gameObject, "Opened");

        trigger.gameObject.DispatchEvent("Knock");
        // 0.4 s is still inside the 0.5 s delay, so the Open trigger is unset and nothing is
        // dispatched. After another 0.2 s the trigger is set and Opened has been sent once.
        Host.RunFor(0.4f);
        Assert.False(animator.GetBool("Open"));
        Assert.Empty(events);
        Host.RunFor(0.2f);

        Assert.True(animator.GetBool("Open"));
        Assert.Equal(new[] { "Opened" }, events);
    }

    [Fact]
    public void J41_EditTextPutsTheEventsStringIntoTheTextAfterTheDelay()
    {
        var label = On<EditTextProOnEvent>("Greet", e =>
        {
            e.gameObject.AddComponent<TextMeshProUGUI>().text = "...";
            // {0} is replaced by the StringEvent's text, here "Ann". Until the 0.5 s delay has
            // passed, the text stays "...".
            e.NewText = "Hello, {0}!";
            e.Delay = 0.5f;
        });

        label.gameObject.DispatchEvent("Greet", new StringEvent("Ann"));
        Host.RunFor(0.4f);
        Assert.Equal("...", label.GetComponent<TMP_Text>().text);
        Host.RunFor(0.2f);

        Assert.Equal("Hello, Ann!", label.GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void J44_HairBonesBecomeJointedBodiesUnderTheRoom()
    {
        var room = new GameObject("Room").AddComponent<Room>();
        var head = new GameObject("Head");
        head.transform.SetParent(room.transform);
        Transform parent = head.transform;
        // Builds the chain Root, then Strand1, then Strand2 under Head, each bone nested inside
        // the one before it.
        foreach (string bone in new[] { "Root", "Strand1", "Strand2" })
        {
            var child = new GameObject(bone).transform;
            child.SetParent(parent);
            parent = child;
        }
        var hair = head.AddComponent<DynamicHair>();
        hair.EndSettings.Mass = 3;

        // Activating the room gives every bone a Rigidbody2D. Root is static, the strands get
        // masses 2 and 3 (EndSettings sets the last one), Strand2 is jointed to Strand1, and both
        // strands end up directly under the room.
        room.gameObject.SetActive(true);

        Rigidbody2D[] bodies = room.GetComponentsInChildren<Rigidbody2D>();
        Assert.Equal(new[] { "Root", "Strand1", "Strand2" }, bodies.Select(b => b.name).OrderBy(n => n));
        Rigidbody2D strand1 = bodies.Single(b => b.name == "Strand1"), strand2 = bodies.Single(b => b.name == "Strand2");
        Assert.Equal(RigidbodyType2D.Static, bodies.Single(b => b.name == "Root").bodyType);
        Assert.Equal((2f, 3f), (strand1.mass, strand2.mass));
        Assert.Same(strand1, strand2.GetComponent<RelativeJoint2D>().connectedBody);
        Assert.Equal(new[] { room.transform, room.transform }, new[] { strand1.transform.parent, strand2.transform.parent });

        var ghost = new GameObject("Ghost").AddComponent<GhostTrigger>();
        // With OnlyOnMouseDown off, a single OnTriggerStay2D call from the ghost moving at (20,
        // -0.5) must leave a total force of (1000, -50) on Strand2.
        ghost.OnlyOnMouseDown = false;
        ghost.GetComponent<Rigidbody2D>().velocity = new Vector2(20, -0.5f);
        Host.Trigger(ghost.gameObject, "OnTriggerStay2D", strand2.gameObject.AddComponent<BoxCollider2D>());
        Assert.Equal(new Vector2(1000, -50), strand2.totalForce);
    }

    [Fact]
    public void J44_AHairBoneKeepsItsRestAngleToItsParent()
    {
        var room = new GameObject("Room").AddComponent<Room>();
        var head = new GameObject("Head");
        head.transform.SetParent(room.transform);
        var root = new GameObject("Root").transform;
        root.SetParent(head.transform);
        // Root at 10 degrees and Strand at -10, both in world space.
        root.eulerAngles = new Vector3(0, 0, 10);
        var strand = new GameObject("Strand").transform;
        strand.SetParent(root);
        strand.eulerAngles = new Vector3(0, 0, -10);
        head.AddComponent<DynamicHair>();

        room.gameObject.SetActive(true);

        // The joint stores the -20 degree difference between the strand and its parent as its
        // angular offset, compared to three decimal places.
        Assert.Equal(-20f, strand.GetComponent<RelativeJoint2D>().angularOffset, 3);
    }
}
