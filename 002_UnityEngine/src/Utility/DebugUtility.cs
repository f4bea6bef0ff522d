namespace Utility
{
    /// <summary>
    /// Imported with "using static" by several scripts, which use none of it; it is empty.
    /// </summary>
    public static class DebugUtility
    {
    }
}
