/// <summary>
/// Saved data that records the file version it was written with.
/// </summary>
public interface IVersionable
{
    FileVersion FileVersion { get; }
    bool IsLatestVersion { get; }
    bool IsSupportedVersion { get; }
}
