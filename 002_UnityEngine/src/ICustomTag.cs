/// <summary>
/// A custom text tag and the text that replaces it.
/// </summary>
public interface ICustomTag
{
    string ActualName { get; set; }

    /// <summary>
    /// The text written in place of the tag.
    /// </summary>
    string GetFullTag();
}

/// <summary>
/// A custom tag registered under its own tag name.
/// </summary>
public interface ICustomNameTag : ICustomTag
{
    string TagName { get; set; }
}

/// <summary>
/// A named tag whose text is wrapped in rich-text tags.
/// </summary>
public interface IWrappedTag : ICustomNameTag
{
    RichTextTags Tags { get; set; }
}
