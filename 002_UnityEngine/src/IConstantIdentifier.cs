/// <summary>
/// An object known by a name that never changes (rooms, characters, items, shops).
/// </summary>
public interface IConstantIdentifier
{
    string ConstantIdentifier { get; }
}
