/*
 * Keeps a static table that maps tag names to ICustomTag objects. TagProcesser.GetNextTag looks
 * names up here to mark a tag as custom and take its GetFullTag text. The static constructor seeds
 * the table with sp and br as fixed strings. It also adds four CC_ tags whose text is read from
 * the CC character settings each time it is fetched.
 */
using System.Collections.Generic;

public static class CustomTags {

	public static readonly string ContinuePageTag = "<cp/>";

	/// <summary>
	/// Keyed by the name between the angle brackets, e.g. "sp" for &lt;sp&gt;. The dictionary is
	/// public, so direct writes skip the empty-name and duplicate checks below.
	/// </summary>
	public static Dictionary<string, ICustomTag> CustomTagsList = new Dictionary<string, ICustomTag>();

	static CustomTags() {
		AddReplacementTag("sp", " ");
		AddReplacementTag("br", "\n");
		AddReplacementTag("CC_First", new PropertyTag(new Property<string>(GetCurrentCharacterFirstName, null)));
		AddReplacementTag("CC_Last", new PropertyTag(new Property<string>(GetCurrentCharacterLastName, null)));
		AddReplacementTag("CC_Nick", new PropertyTag(new Property<string>(GetCurrentCharacterNickname, null)));
		AddReplacementTag("CC_Full", new PropertyTag(new Property<string>(GetCurrentCharacterFullName, null)));
	}

	/// <summary>
	/// Returns null when no CC settings object is found. PreprocessText then reinserts the original
	/// tag text unchanged.
	/// </summary>
	private static string GetCurrentCharacterFirstName() {
		var setting = Settings.GetCharacterSettings("CC");
		if (setting) {
			return setting.FirstNameString;
		}
		return null;
	}
	private static string GetCurrentCharacterLastName() {
		var setting = Settings.GetCharacterSettings("CC");
		if (setting) {
			return setting.LastNameString;
		}
		return null;
	}
	
	private static string GetCurrentCharacterNickname() {
		var setting = Settings.GetCharacterSettings("CC");
		if (setting) {
			return setting.NicknameString;
		}

		return null;
	}
	
	private static string GetCurrentCharacterFullName() {
		var setting = Settings.GetCharacterSettings("CC");
		if (setting) {
			return setting.FullName;
		}
		return null;
	}

	public static void AddReplacementTag(string tag, string replacement) {
		AddReplacementTag(new CustomNameTag() {TagName = tag, ActualName = replacement});
	}

	public static void AddReplacementTag(string tag, ICustomTag replacement) {
		// An empty or null name can never match a parsed tag, so it is dropped.
		if (string.IsNullOrEmpty(tag)) {
			return;
		}

		// A duplicate name is silently ignored, so the first registration wins. To replace a tag,
		// remove it first.
		if (!CustomTagsList.ContainsKey(tag)) {
			CustomTagsList.Add(tag, replacement);
		}
	}

	/// <summary>	
	/// Adds the tag as a replacement tag so that when it is seen in text it is replaced with the mapped string.
	/// ex, upon seeing <sp>, <sp> gets replaced with " "
	/// </summary>
	/// <param name="tag"></param>
	public static void AddReplacementTag(ICustomNameTag tag) {
		if (string.IsNullOrEmpty(tag.TagName)) {
			return;
		}

		if (!CustomTagsList.ContainsKey(tag.TagName)) {
			CustomTagsList.Add(tag.TagName, tag);
		}
	}

	/// <summary>
	/// Stops replacing a certain tag.
	/// </summary>
	/// <param name="tag"></param>
	public static void RemoveReplacementTag(ICustomNameTag tag) {
		if (CustomTagsList.ContainsKey(tag.TagName)) {
			CustomTagsList.Remove(tag.TagName);
		}
	}
}
