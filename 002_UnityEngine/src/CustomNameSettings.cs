/*
 * Registers the configured name tags and grouped tags with CustomTags when the asset is enabled.
 * NameTagPair and CustomName hold a pairing of tag and name, and CustomName's full tag is just the
 * name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (fileName = "CustomNameSettings", menuName = "Settings/CustomNameSettings", order = 2)]
public class CustomNameSettings : ScriptableObject
{
	public List<CustomNameTag> CustomNames = new List<CustomNameTag>();
	public List<CustomGroupedTags> GroupedTags = new List<CustomGroupedTags>();

	private void OnEnable()
	{
		foreach (CustomNameTag tag in CustomNames)
		{
			CustomTags.AddReplacementTag(tag);
		}

		foreach (CustomGroupedTags tag in GroupedTags)
		{
			// This runs after the CustomNames loop, so the lookup sees whatever that loop
			// registered; the group is registered only after its members are resolved.
			tag.UpdateReferencedTags();
			CustomTags.AddReplacementTag(tag);
		}
	}
}

[System.Serializable]
public class NameTagPair
{
	public string Tag;
	public string Name;
}

[System.Serializable]
public class CustomName : ICustomNameTag
{
	[SerializeField]
	private NameTagPair _NameTagPair = new NameTagPair();

	public NameTagPair NameTagPair
	{
		get { return _NameTagPair; }
		set { _NameTagPair = value; }
	}

	public string TagName
	{
		get { return _NameTagPair.Tag; }
		set { _NameTagPair.Tag = value; }
	}

	public string ActualName
	{
		get { return _NameTagPair.Name; }
		set { _NameTagPair.Name = value; }
	}

	public virtual string GetFullTag()
	{
		return ActualName;
	}
}
