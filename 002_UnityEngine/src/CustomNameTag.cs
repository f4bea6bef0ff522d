/*
 * Adds rich-text wrapping to a custom name: the full tag surrounds the name with a color tag built
 * from WrappingColor and with the prefix and postfix strings.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CustomNameTag : CustomName, IWrappedTag
{
	[SerializeField]
	private RichTextTags _Tags = new RichTextTags();

	public RichTextTags Tags
	{
		get { return _Tags; }
		set { _Tags = value; }
	}

	public override string GetFullTag()
	{
		return WrapText(ActualName);
	}

	public string WrapText (string text)
	{
		return string.Format("{0}{1}{2}{3}{4}", _Tags.ColorOpeningTag, _Tags.PrefixTags, text, _Tags.PostfixTags, _Tags.ColorClosingTag);
	}
}

[System.Serializable]
public class RichTextTags
{
	[HideInInspector]
	public Color WrappingColor;
	/// <summary>
	/// Prefix and postfix are not serialized, so they are null after loading; string.Format renders
	/// null as empty text.
	/// </summary>
	[NonSerialized]
	public string PrefixTags;
	[NonSerialized]
	public string PostfixTags;

	public string ColorOpeningTag
	{
		get
		{
			return string.Format("<color=#{0}>", ColorUtility.ToHtmlStringRGBA(WrappingColor));
		}
	}

	public string ColorClosingTag
	{
		get
		{
			return "</color>";
		}
	}
}
