using UnityEngine;
using UnityEngine.Analytics;
using System.Linq;

/// Since there is a lot of stuff to do with the text in terms of Tag removing, replacing,
/// word by word controlling, getting data from the text, etc. This class does all of that.

public static class TextPreprocesser {

	/// <summary>
	/// Tags are trimmed and recorded first, then custom ones expanded; unused standard tags are put
	/// back so markup survives.
	/// </summary>
	public static string PreprocessText(string input) {
		input = TagProcesser.TrimRichText(input, out var tagInfo, TagProcesser.TagType.Both);
		input = TagProcesser.ProcessCustomTags(input, tagInfo, true);
		return input;
	}
}
