using System;
using System.Linq.Expressions;
using UnityEngine;

/// <summary>
/// Per-object action groups and properties for tweens.
/// </summary>
public static class ActionExtensions
{
    /// <summary>The object's own action group, ticked every frame while the object lives.</summary>
    public static ActionSystem.ActionGroup GetActions(this Component component)
    {
        return component.gameObject.GetActions();
    }

    /// <summary>The object's own action group, ticked every frame while the object lives.</summary>
    public static ActionSystem.ActionGroup GetActions(this GameObject gameObject)
    {
        return gameObject.GetOrAddComponent<ObjectActions>().Actions;
    }

    /// <summary>The field or property of obj named by the lambda, e.g. t => t.position.</summary>
    public static Property<TVal> GetProperty<TObj, TVal>(this TObj obj, Expression<Func<TObj, TVal>> member)
    {
        Func<TObj, TVal> get = member.Compile();
        ParameterExpression value = Expression.Parameter(typeof(TVal));
        Action<TObj, TVal> set = Expression.Lambda<Action<TObj, TVal>>(
            Expression.Assign(member.Body, value), member.Parameters[0], value).Compile();
        return new Property<TVal>(() => get(obj), v => set(obj, v));
    }

    /// <summary>The alpha of the renderer's colour.</summary>
    public static Property<float> GetAlphaProperty(this SpriteRenderer renderer)
    {
        return new Property<float>(() => renderer.color.a, alpha =>
        {
            Color color = renderer.color;
            color.a = alpha;
            renderer.color = color;
        });
    }
}
