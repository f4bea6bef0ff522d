/// <summary>
/// Imported with "using static" by the lab game scripts, which use none of it; it is empty.
/// </summary>
public static class GameSceneDataStructure
{
}
