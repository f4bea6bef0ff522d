using System;
using UnityEngine;
using Yarn;

/// <summary>
/// Represents a <see cref="Yarn.IVariableStorage"/> that subclasses <see
/// cref="MonoBehaviour"/>. This allows it to be used anywhere in a Unity
/// scene.
/// </summary>
public abstract class VariableStorageBehaviour : MonoBehaviour, IVariableStorage
{
    /// <summary>
    /// Clear all variables to their initial values.
    /// </summary>
    public abstract void ResetToDefaults ();

    /// <summary>
    /// Throws a <see cref="NotImplementedException"/> exception, as the
    /// subclass is expected to implement this method.
    /// </summary>
    public virtual Value GetValue (string variableName)
    {
        // Any subclass that does not override this fails only when the method is called, not at
        // compile time, because these three members are virtual rather than abstract like
        // ResetToDefaults.
        throw new NotImplementedException();
    }

    /// <summary>
    /// Throws a <see cref="NotImplementedException"/> exception, as the
    /// subclass is expected to implement this method.
    /// </summary>
    public virtual void SetValue (string variableName, Value value)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Throws a <see cref="NotImplementedException"/> exception, as the
    /// subclass is expected to implement this method.
    /// </summary>
    public virtual void Clear ()
    {
        throw new NotImplementedException();
    }
}
