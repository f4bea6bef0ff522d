namespace UEAT
{
    /// <summary>
    /// Reads and writes one property of a target object.
    /// </summary>
    public interface IPropertyDelegate<T>
    {
        bool CanGet { get; }
        bool CanSet { get; }
        bool CanGetSet { get; }
        bool IsValid { get; }
        T GetValue();
        void SetValue(T value);
    }
}
