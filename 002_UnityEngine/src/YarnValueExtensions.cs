using Yarn;

/// <summary>Class for the extension methods used by the Yarn plugin.</summary>
/// <threadsafety instance="false" static="true" />
internal static class YarnValueExtensions
{
    /// <summary>Gets the value if variable.</summary>
    /// <remarks>
    /// If me's type is Variable, this function gets the current value of that
    /// variable and returns it. Otherwise, it returns me. Useful for getting the
    /// value of variables.
    /// </remarks>
    /// <returns>The value if variable.</returns>
    /// <param name="me">Me.</param>
    public static Value GetValueIfVariable(this Value me)
    {
        // Only Variable-typed values are looked up. Literals pass through unchanged, so callers
        // can accept either a variable or a literal.
        if (me.type == Value.Type.Variable)
        {
            return VariableStorage.GetVariable(me.variableName);
        }
        else
        {
            return me;
        }
    }
}
