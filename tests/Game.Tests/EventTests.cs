/*
 * Checks named-event dispatch on game objects and on the game session: handler order and payload,
 * disconnecting during a dispatch, one-shot routines, the session's per-frame update events, and a
 * component that reacts to an event. The constructor calls Host.Reset, and xUnit runs it before
 * every test because each test gets a new instance. Handlers are plain lambdas that append to a
 * local log, so each assert compares the exact order of calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

public class EventTests
{
    public EventTests()
    {
        Host.Reset();
    }

    /// <summary>Sets a serialized field, as the editor would have saved it.</summary>
    internal static void SetField(object obj, string name, object value)
    {
        // GetField finds instance fields, public or private, on the runtime type. A private field
        // declared only on a base class is not found, so SetValue would then throw.
        obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(obj, value);
    }

    [Fact]
    public void DispatchCallsHandlersInConnectionOrderWithTheData()
    {
        var go = new GameObject("a");
        var log = new List<string>();
        // Handlers may take the event data or no argument. The "Other" handler checks that a
        // dispatch reaches only handlers of the named event, and the expected "1:hi" shows the
        // StringEvent turns into its text when concatenated.
        go.Connect("Said", data => log.Add("1:" + (data as StringEvent)));
        EventSystem.Connect(go, "Said", () => log.Add("2"));
        go.Connect("Other", _ => log.Add("other"));

        go.DispatchEvent("Said", new StringEvent("hi"));

        Assert.Equal(new[] { "1:hi", "2" }, log);
    }

    [Fact]
    public void HandlerDisconnectedDuringDispatchIsNotCalled()
    {
        var go = new GameObject("a");
        var log = new List<string>();
        Action<EventData> second = _ => log.Add("second");
        // first starts as null so that the lambda assigned below can refer to itself when it
        // disconnects.
        Action<EventData> first = null;
        first = _ =>
        {
            log.Add("first");
            go.Disconnect("E", first);
            go.Disconnect("E", second);
        };
        go.Connect("E", first);
        go.Connect("E", second);

        go.DispatchEvent("E");
        go.DispatchEvent("E");

        // second was connected when the first dispatch began, but first removes it, so it must not
        // run. The second dispatch then finds no handlers at all.
        Assert.Equal(new[] { "first" }, log);
    }

    [Fact]
    public void OneShotEventRoutineFiresOnce()
    {
        int calls = 0;
        EventRoutine.Create(Game.GameSession, "Loaded", () => calls++);

        Game.GameSession.DispatchEvent("Loaded");
        Game.GameSession.DispatchEvent("Loaded");

        // One call after two dispatches shows the routine fires only for the first "Loaded".
        Assert.Equal(1, calls);
    }

    [Fact]
    public void SessionSendsLogicUpdateOnlyWhileNotPaused()
    {
        int updates = 0, logicUpdates = 0;
        Game.GameSession.Connect(Events.Update, () => updates++);
        Game.GameSession.Connect("LogicUpdate", () => logicUpdates++);

        Host.Frame();
        Game.Paused = true;
        Host.Frame();
        Game.Paused = false;

        // Two frames, the second one paused: Update is counted in both, and LogicUpdate only in
        // the unpaused one.
        Assert.Equal(2, updates);
        Assert.Equal(1, logicUpdates);
    }

    [Fact]
    public void J38_SetObjectActiveOnEventActivatesTargetAndSendsItsEvent()
    {
        var target = new GameObject("target");
        target.SetActive(false);
        var go = new GameObject("switch");
        go.SetActive(false);
        // The fields are set while the object is inactive, as the editor would have saved them,
        // and the object is activated only afterwards.
        var component = go.AddComponent<SetObjectActiveOnEvent>();
        component.TargetObj = target;
        SetField(component, "_ListenEventName", (Events)"Open");
        SetField(component, "_DispatchEventNames", new Events[] { "Opened" });
        go.SetActive(true);
        bool sent = false;
        // sent captures whether the target was already active when "Opened" went out, so the test
        // checks that activation comes before the dispatch.
        go.Connect("Opened", () => sent = target.activeSelf);

        go.DispatchEvent("Open");

        Assert.True(target.activeSelf);
        Assert.True(sent);
    }
}
