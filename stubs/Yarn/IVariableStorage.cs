// Stand-in for the Yarn Spinner runtime (Yarn): where scripts read and write variables.
namespace Yarn
{
    /// <summary>Variable store; names arrive with their "$" and may be dotted ("$Holder.Var").</summary>
    public interface IVariableStorage
    {
        Value GetValue(string variableName);
        void SetValue(string variableName, Value value);
        void Clear();
    }
}
