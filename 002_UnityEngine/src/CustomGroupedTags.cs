/*
 * Defines a tag that stands for several other custom tags whose names are joined with '+', and
 * resolves them against CustomTags.CustomTagsList. The resolved list is rebuilt when TagName is
 * set or when UpdateReferencedTags is called. GetFullTag joins the resolved tags' names with
 * spaces inside the color and prefix/postfix wrapping.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CustomGroupedTags : IWrappedTag
{
	[SerializeField]
	private RichTextTags _Tags = new RichTextTags();
	[Tooltip("Tags are seperated by '+'.")]
	[SerializeField]
	private string _TagName;
	private List<ICustomTag> ReferencedTags = new List<ICustomTag>();

	public string TagName
	{
		get { return _TagName;}
		set
		{
			_TagName = value; 
			UpdateReferencedTags();
		}
	}
	public void UpdateReferencedTags()
	{
		ReferencedTags.Clear();
		string[] tagNames = _TagName.Split('+');
		foreach (string tagName in tagNames)
		{
			ICustomTag referencedTag;
			// Names that are not in the list at this moment are skipped, so tags registered later
			// are only picked up by another call.
			if (CustomTags.CustomTagsList.TryGetValue(tagName, out referencedTag))
			{
				ReferencedTags.Add(referencedTag);
			}
		}
	}

	public string ActualName
	{
		get { return _TagName; }
		// Unlike TagName, this setter does not rebuild the referenced list.
		set { _TagName = value; }
	}

	public RichTextTags Tags
	{
		get { return _Tags; }
		set { _Tags = value; }
	}

	public string GetFullTag()
	{
		string combinedString = _Tags.ColorOpeningTag + _Tags.PrefixTags;
		int openingLength = combinedString.Length;
		foreach(var tag in ReferencedTags)
		{
			if (!string.IsNullOrEmpty(tag.ActualName))
			{
				combinedString += tag.ActualName;
				combinedString += " ";
            }
			
		}
		// Drops the space left after the last name: names A and B give "A B ", which is trimmed to
		// "A B". The trim is skipped when no name was appended.
		if (combinedString.Length > openingLength)
		{
			combinedString = combinedString.Remove(combinedString.Length-1);
		}
		combinedString += _Tags.PostfixTags + _Tags.ColorClosingTag;

		return combinedString;
	}
}
