using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Helpers on engine objects and lists.
/// </summary>
public static class ExtensionMethods
{
    public static void Destroy(this GameObject go)
    {
        Object.Destroy(go);
    }

    /// <summary>
    /// Destroy in play mode, DestroyImmediate in the editor.
    /// </summary>
    public static void DestroyAgnostic(this GameObject go)
    {
        if (Application.isPlaying)
        {
            Object.Destroy(go);
        }
        else
        {
            Object.DestroyImmediate(go);
        }
    }

    /// <summary>
    /// The existing T on go, or a new one.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        var component = go.GetComponent<T>();
        return component ? component : go.AddComponent<T>();
    }

    public static T GetOrAddComponent<T>(this Component c) where T : Component
    {
        return c.gameObject.GetOrAddComponent<T>();
    }

    /// <summary>
    /// The first T on go or its children, or a new one on go.
    /// </summary>
    public static T GetOrAddComponentInChildren<T>(this GameObject go) where T : Component
    {
        var component = go.GetComponentInChildren<T>();
        return component ? component : go.AddComponent<T>();
    }

    /// <summary>
    /// Changes the alpha and keeps the colour.
    /// </summary>
    public static void SetAlpha(this SpriteRenderer r, float alpha)
    {
        var color = r.color;
        color.a = alpha;
        r.color = color;
    }

    public static void SetAllPersistantListenerStates(this UnityEventBase e, UnityEventCallState state)
    {
        for (int i = 0; i < e.GetPersistentEventCount(); i++)
        {
            e.SetPersistentListenerState(i, state);
        }
    }

    /// <summary>
    /// Sets the layer of go and its children (inactive ones too when includeInactive); objects
    /// whose layer is in excludeMask keep theirs.
    /// </summary>
    public static void SetLayerRecursively(this GameObject go, int layer, bool includeInactive = false, int excludeMask = 0)
    {
        foreach (var t in go.GetComponentsInChildren<Transform>(includeInactive))
        {
            if ((excludeMask & (1 << t.gameObject.layer)) == 0)
            {
                t.gameObject.layer = layer;
            }
        }
    }

    /// <summary>
    /// Centres the collider on the bounds of the renderers on its object and below, and when
    /// resize is set also gives it their size.
    /// </summary>
    public static void ResizeToRenderer(this BoxCollider2D col, bool resize = true)
    {
        var renderers = col.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            return;
        }
        var bounds = renderers[0].bounds;
        foreach (var r in renderers)
        {
            bounds.Encapsulate(r.bounds);
        }
        var t = col.transform;
        col.offset = t.InverseTransformPoint(bounds.center);
        if (resize)
        {
            var scale = t.lossyScale;
            col.size = new Vector2(bounds.size.x / Mathf.Abs(scale.x), bounds.size.y / Mathf.Abs(scale.y));
        }
    }

    /// <summary>
    /// Enables or disables every T (a Behaviour or a Renderer) on go and its children.
    /// </summary>
    public static void SetComponentsEnabledRecursive<T>(this GameObject go, bool enabled) where T : Component
    {
        foreach (var component in go.GetComponentsInChildren<T>(true))
        {
            if (component is Behaviour behaviour)
            {
                behaviour.enabled = enabled;
            }
            else if (component is Renderer renderer)
            {
                renderer.enabled = enabled;
            }
        }
    }

    /// <summary>
    /// The depth of the deepest descendant, counting direct children as depth 0.
    /// </summary>
    public static int GetDepth(this Transform t)
    {
        int depth = 0;
        foreach (Transform child in t)
        {
            if (child.childCount > 0)
            {
                depth = Mathf.Max(depth, 1 + child.GetDepth());
            }
        }
        return depth;
    }

    /// <summary>
    /// A random element, or default when the list is empty.
    /// </summary>
    public static T RandomFrom<T>(this IList<T> list)
    {
        return list.Count == 0 ? default : list[Random.Range(0, list.Count)];
    }

    public static T Front<T>(this IList<T> list)
    {
        return list[0];
    }

    public static T Back<T>(this IList<T> list)
    {
        return list[list.Count - 1];
    }

    public static void PopBack<T>(this List<T> list)
    {
        list.RemoveAt(list.Count - 1);
    }

    /// <summary>
    /// Runs fn in this frame's LateUpdate (the next one when called during LateUpdate), unless
    /// go has been destroyed by then.
    /// </summary>
    public static void CallFunctionOnLateUpdate(this GameObject go, System.Action fn)
    {
        EventRoutine.Create(Game.GameSession, Events.LateUpdate, () =>
        {
            if (go)
            {
                fn();
            }
        });
    }

    /// <summary>
    /// Runs fn next frame, from a coroutine on go.
    /// </summary>
    public static void CallFunctionNextFrame(this GameObject go, System.Action fn)
    {
        go.GetOrAddComponent<ObjectActions>().StartCoroutine(AfterFrames(1, fn));
    }

    /// <summary>
    /// Dispatches name on go in each of the next two frames.
    /// </summary>
    public static void DispatchEventNextTwoFrames(this GameObject go, Events name)
    {
        var host = go.GetOrAddComponent<ObjectActions>();
        host.StartCoroutine(AfterFrames(1, () => go.DispatchEvent(name)));
        host.StartCoroutine(AfterFrames(2, () => go.DispatchEvent(name)));
    }

    static IEnumerator AfterFrames(int frames, System.Action fn)
    {
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }
        fn();
    }

    public static bool IsSelected(this Selectable s)
    {
        return UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == s.gameObject;
    }

    /// <summary>
    /// Whether type derives from or implements baseType; includeSelf also accepts baseType itself.
    /// </summary>
    public static bool IsDerivedFrom(this System.Type type, System.Type baseType, bool includeSelf)
    {
        return baseType.IsAssignableFrom(type) && (includeSelf || type != baseType);
    }

    /// <summary>
    /// The value's type and text, e.g. "Number 3", for logs.
    /// </summary>
    public static string ToStringDebug(this Yarn.Value v)
    {
        return v.type + " " + v.AsString;
    }
}
