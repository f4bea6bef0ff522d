using System;
using System.Collections.Generic;
using UnityEngine;

public static class TagProcesser {
	//enough to cover <b> <i> and <color=x>. if ever add other tags need to change this and the replacement method in style mode
	private static readonly string[] ValidTags = {"i", "b", "color"};

	/// <summary>
	/// offset tracks how far the message has shifted from the indices recorded while tags were
	/// removed. Example: a 4-char tag replaced by 1 char moves later tags by -3.
	/// </summary>
	public static string ProcessCustomTags(string message, List<TagInfo> tagList, bool addInUnused = false) {
		int offset = 0;
		for (int i = 0; i < tagList.Count; i++) {
			string toAddIn = null;
			if (tagList[i].IsCustom) {
				toAddIn = tagList[i].CustomBehaviorFunc();
			}
			else if (tagList[i].IsSelfClosing) {
				toAddIn = ParseVariableTag(tagList[i]);
			}
			if (toAddIn != null) {
				//Replace tag with the message from the custom tag
				message = message.Insert(tagList[i].Index + offset, toAddIn);
				offset += toAddIn.Length - tagList[i].TagText.Length;
				// Handled tags are removed, so i is stepped back to revisit the next entry.
				tagList.RemoveAt(i);
				--i;
			}
			else if (addInUnused) {
				toAddIn = tagList[i].TagText;
				message = message.Insert(tagList[i].Index + offset, toAddIn);
				offset += toAddIn.Length - tagList[i].TagText.Length;
				tagList.RemoveAt(i);
				--i;
			}
			else {
				//doesn't add to message so narrow the gap that we are tracking
				offset -= tagList[i].TagText.Length;
			}
		}

		return message;
	}


	public static string ParseVariableTag(TagInfo info) {
		return ParseFunctionCall(info.TagName);
	}

	/// <summary>
	/// 		Takes the function to call, runs it, converts it into a string to insert, and then preprocesses it. May be slow?
	/// </summary>
	/// <param name="function"></param>
	/// <returns></returns>
	private static string ParseFunctionCall(string function) {
		string message;
		try {
			message = DialogueManager.Instance.ExecuteStatement(function).AsString;
		}
		catch (InvalidOperationException) {
			message = function;
		}
		message = TextPreprocesser.PreprocessText(message);
		return message;
	}

	/// <summary>
	/// 	The meat and bones.
	/// 	Goes through text discovering tags, or removing them and returning their assigned values.
	/// </summary>
	/// <param name="inputText">the current text of the message</param>
	/// <param name="outInfo">returns a list of all the tags removed, their args</param>
	/// <returns></returns>
	public static string TrimRichText(string inputText, out List<TagInfo> outInfo, TagType tagType = TagType.Both) {
		// Kept so an unbalanced closing tag returns the text unchanged.
		string returnStr = inputText;
		outInfo = new List<TagInfo>();
		Stack<TagInfo> tagStack = new Stack<TagInfo>(); //Used to find opening and closing tags

		TagInfo info;
		int workingIndex = 0; //The index of the character in the string we're currently at.
		int rangeAdjustment = workingIndex; //The adjustment to the range we search in so we always start at the current tag

		while (workingIndex < inputText.Length && GetNextTag(inputText.Substring(workingIndex, inputText.Length - workingIndex), out info)) {
			workingIndex += info.Index;
			// GetNextTag indexes into the remaining substring; adding rangeAdjustment turns it
			// into an index in the text.
			info.Index += rangeAdjustment;

			rangeAdjustment = info.Index;
			if (info.IsOpening) {
				//Adds to stack and removes clutter from string if it is one we're looking for
				if (!info.IsSelfClosing) {
					tagStack.Push(info);
				}
				// Tags of the requested type are removed and recorded; others are stepped over and
				// left in place.
				if (((int) info.Type & (int) tagType) > 0) {
					outInfo.Add(info);
					inputText = inputText.Remove(workingIndex, info.TagText.Length);
				}
				else {
					workingIndex += info.TagText.Length;
				}

				rangeAdjustment += info.TagText.Length;
			}
			else {
				// A closing tag with no matching open tag aborts the whole trim and clears the tag
				// list.
				if (tagStack.Count == 0 || tagStack.Peek().ValidTagIndex != info.ValidTagIndex) {
					//if there is an unbalanced tag, don't do anything
					outInfo.Clear();
					return returnStr;
				}
				if (((int) info.Type & (int) tagType) > 0) {
					outInfo.Add(info);
					inputText = inputText.Remove(workingIndex, info.TagText.Length);
				}
				else {
					workingIndex += info.TagText.Length;
				}

				rangeAdjustment += info.TagText.Length;
				//set the ending tag's index properly
				TagInfo opening = tagStack.Pop();
				opening.OtherEndIndex = info.Index;
				info.OtherEndIndex = opening.Index;
			}
		}

		return inputText;
	}

	/// <summary>
	/// Finds the next tag that is valid in the valid tag array.
	/// </summary>
	/// <param name="input"></param>
	/// <param name="outInfo">Empty if no tag was found, full information if the tag was good</param>
	/// <returns></returns>
	public static bool GetNextTag(string input, out TagInfo outInfo) {
		outInfo = new TagInfo();
		bool isOpeningTag = true;
		int openingIndex = input.IndexOf('<');
		if (openingIndex == -1) {
			return false;
		}

		int nameIndex = openingIndex + 1;

		if (nameIndex < input.Length && input[nameIndex] == '/') {
			isOpeningTag = false;
			nameIndex++;
		}
		
		int closingTagIndex = -1;
		for (int j = nameIndex; j < input.Length; ++j) {
			// A '<' followed by '/' inside a tag restarts the search there as a closing tag.
			if (input[j] == '<') {
				++j;
				if (j < input.Length && input[j] == '/') {
					//may have found a tag with an empty variable, keep looking
					isOpeningTag = false;
					openingIndex = j - 1;
					nameIndex = j + 1;
				}
			}
			else if (input[j] == '>') {
				closingTagIndex = j;
				break;
			}
		}


		// Needs a '>' and at least one name character; "<>" or "</>" is not a tag, but one may follow it.
		if (closingTagIndex == -1) {
			return false;
		}
		if (closingTagIndex - nameIndex <= 0) {
			if (!GetNextTag(input.Substring(closingTagIndex + 1), out outInfo)) {
				return false;
			}
			outInfo.Index += closingTagIndex + 1;
			return true;
		}
		//open and close tag
		closingTagIndex = closingTagIndex - openingIndex;
		string tag = input.Substring(openingIndex, closingTagIndex + 1);

		//number of chars between the '<' and the '='
		int equalsIndex = tag.IndexOf('=');
		bool isSelfClosing = tag[closingTagIndex - 1] == '/';
		if (isSelfClosing) {
			//shorten the closing index to account for the '/' char
			closingTagIndex--;
		}

		int variableAssignmentLength;
		//If it has no '=', it's enclosed and not assigned but starts with a ' ' (ex. <paws li wiggle>), so don't trim leading
		//and closing chars
		bool isAssigned = true;
		string assignedValue = "";
		if (equalsIndex == -1) {
			//Without a '=', the name runs up to the closing tag
			equalsIndex = closingTagIndex;
			isAssigned = false;
		}
		else {
			//Count the chars between the '=' and the closing tag
			variableAssignmentLength = closingTagIndex - (equalsIndex + 1);
			//tag contains '=' and assignment but can't modify, so use substring as variableAssignmentLength holds the length from equals to the closing tag, and not the actual substring
			assignedValue = tag.Substring(equalsIndex + 1, variableAssignmentLength);
		}

		int tagStartIndex = "<".Length;
		if (!isOpeningTag) {
			tagStartIndex += "/".Length;
		}
		//Get the tag text without the open and closing tags as one string
		string tagName = tag.Substring(tagStartIndex, equalsIndex - tagStartIndex);

		//If it's a haven't assigned it, it'll be no variable, no space, and should be closing
		outInfo.AssignedValue = assignedValue;
		outInfo.TagName = tagName;
		outInfo.IsAssigned = isAssigned;


		outInfo.Index = openingIndex;
		outInfo.TagText = tag;
		outInfo.IsOpening = isOpeningTag;
		outInfo.IsSelfClosing = isSelfClosing;
		outInfo.ValidTagIndex = Array.IndexOf(ValidTags, tagName);

		// Registered custom names take precedence; every other tag is marked Standard.
		if (CustomTags.CustomTagsList.TryGetValue(tagName, out ICustomTag customTag)) {
			outInfo.IsCustom = true;
			outInfo.CustomBehaviorFunc = customTag.GetFullTag;
			return true;
		}

		outInfo.Type = TagType.Standard;
		return true;
	}

	/// <summary>
	/// Assumes there are no open tokens by this point, and sets them to match the stack. Garbage collection may check that
	/// every text is properly closed, but setting things inside of it to that assumption is better than finding closed tokens outside of it
	/// </summary>
	public static void FillInSplitTags(string[] splitWords) {
		List<TagInfo> tagStack = new List<TagInfo>();
		for (int i = 0; i < splitWords.Length; i++) {
			int offsetIndex = 0;
			foreach (TagInfo tag in tagStack) {
				splitWords[i] = splitWords[i].Insert(offsetIndex, tag.TagText);
				offsetIndex += tag.TagText.Length;
			}

			string secondHalf = splitWords[i].Substring(offsetIndex, splitWords[i].Length - offsetIndex);

			while (GetNextTag(secondHalf, out TagInfo info)) {
				if (info.IsOpening) {
					if (!info.IsSelfClosing && info.ValidTagIndex >= 0) {
						tagStack.Add(info);
					}
				}
				else if (tagStack.Count > 0 && tagStack.Back().ValidTagIndex == info.ValidTagIndex) {
					tagStack.PopBack();
				}

				offsetIndex += info.Index + info.TagText.Length;
				secondHalf = splitWords[i].Substring(offsetIndex, splitWords[i].Length - offsetIndex);
			}

			for (int j = tagStack.Count - 1; j >= 0; j--) {
				// Only i, b and color are carried across words; the newest is closed first.
				splitWords[i] += string.Format("</{0}>", ValidTags[tagStack[j].ValidTagIndex]);
			}
		}
	}

	/// <summary>
	/// Flag values so TrimRichText can select either kind or both with a bitwise AND.
	/// </summary>
	[Flags]
	public enum TagType {
		Custom = 1,
		Standard = 1 << 1,
		Both = Custom | Standard
	}

	public class TagInfo {
		public int Index; //Tag start index
		public int OtherEndIndex; //Only matters if closing tag
		public string TagText; //The text of the entirety of the tag

		public int ValidTagIndex; //index in ValidTags of what tag this is
		public bool IsOpening; //open/closing tag
		public bool IsSelfClosing;

		public TagType Type;

		public bool IsAssigned;
		public string TagName;
		public string AssignedValue;
		public Func<string> CustomBehaviorFunc;
		
		public bool IsCustom {
			get => (Type & TagType.Custom) != 0;
			set {
				if (value) {
					Type |= TagType.Custom;
				}
				else {
					// XOR toggles, so clearing an unset Custom flag sets it instead.
					Type ^= TagType.Custom;
				}
			}
		}
	}
}
