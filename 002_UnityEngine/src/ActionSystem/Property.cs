using System;

/// <summary>
/// A value reached through a getter and a setter, e.g. a member of an object, for tweens.
/// </summary>
public class Property<T>
{
    private readonly Func<T> Getter;
    private readonly Action<T> Setter;

    public Property(Func<T> getter, Action<T> setter)
    {
        Getter = getter;
        Setter = setter;
    }

    public T Get()
    {
        return Getter();
    }

    public void Set(T value)
    {
        Setter(value);
    }
}
