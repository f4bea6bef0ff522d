/*
 * Parses transform arguments such as position, rotation+ or scale- with a vector or the word
 * default. It builds a mode and an offset for each channel and later applies them to a Transform.
 * Each of position, rotation and scale has its own TransformationType. None leaves the channel
 * untouched, Setting overwrites it, Adding combines the offset with the current value, and Reset
 * copies the supplied defaults. MergeWith overlays another instance channel by channel, so the
 * other instance wins wherever it has set a mode.
 */
using UnityEngine;

[System.Serializable]
public class NodeTransformation
{
	static public bool IsTransformationArgName (string argName)
	{
		// Prefix match, so suffixed forms such as position+ also pass, as does any name that
		// starts with these words.
		return argName.StartsWith("position") || argName.StartsWith("rotation") || argName.StartsWith("scale");
	}

	[SerializeField]
	private TransformInfo Offset;
	[System.Serializable]
	public enum TransformationType
	{
		None,
		Reset,
		Setting,
		Adding
	}
	[SerializeField]
	private TransformationType PositionType;
	[SerializeField]
	private TransformationType RotationType;
	[SerializeField]
	private TransformationType ScaleType;

	/// <summary>
	/// Returns false without changing state when the value is neither default nor a parseable
	/// Vector3, or when the trimmed name is not position, rotation or scale.
	/// </summary>
	public bool ParseTransformationArg(string argName, string param)
	{
		// These come in four different states:
		// _              -- This value is "Setting" the transform to the new val
		// _+             -- This value is "Adding" to the default transform val
		// _-             -- This value is "Subtracting" to the default transform val
		// _(Unparseable) -- This value is "Resetting" to the default transform val
		bool isSet = true;
		bool isAdding = false;
		bool isReset = false;
		// Default to preset mode
		if (argName.EndsWith('+') || argName.EndsWith('-'))
		{
			isSet = false;
			isAdding = argName.EndsWith('+');
			argName = argName.Remove(argName.Length - 1); // Trim off the operator at the end
		}

		// Parse input
		Vector3 result = new Vector3();
		// Reset is chosen only for the word default, in any letter case; any other text must parse
		// as a Vector3.
		if (param.ToLower() == "default")
		{
			isReset = true;
		}
		else
		{
			if (!CommandHandler.TryParseVector3(param, out result))
			{
				return false;
			}
		}

		// Check if is a valid transformation arg
		if (argName == "position")
		{
			if (isReset)
			{
				// Reset changes only the mode; the stored offset is kept.
				PositionType = TransformationType.Reset;
			}
			else
			{
				// Both + and - leave the channel in Adding, and earlier offsets remain. For
				// example, position (5,0,0) then position+ (1,0,0) ends as Adding with offset
				// (6,0,0), and a following position- (0,2,0) gives (6,-2,0).
				PositionType = TransformationType.Adding;
				if (isSet)
				{
					Offset.Position = result;
					PositionType = TransformationType.Setting;
				}
				else if (isAdding)
				{
					Offset.Position += result;
				}
				else
				{
					Offset.Position -= result;
				}
			}
			return true;
		}
		else if (argName == "rotation")
		{
			if (isReset)
			{
				RotationType = TransformationType.Reset;
			}
			else
			{
				// Vectors are Euler angles in degrees, and offsets combine by quaternion
				// multiplication rather than by summing angles.
				RotationType = TransformationType.Adding;
				if (isSet)
				{
					Offset.Rotation = Quaternion.Euler(result);
					RotationType = TransformationType.Setting;
				}
				else if (isAdding)
				{
					Offset.Rotation *= Quaternion.Euler(result);
				}
				else
				{
					Offset.Rotation *= Quaternion.Euler(-result);
				}
			}
			return true;
		}
		else if (argName == "scale")
		{
			if (isReset)
			{
				ScaleType = TransformationType.Reset;
			}
			else
			{
				ScaleType = TransformationType.Adding;
				if (isSet)
				{
					Offset.Scale = result;
					ScaleType = TransformationType.Setting;
				}
				else if (isAdding)
				{
					Offset.Scale += result;
				}
				else
				{
					Offset.Scale -= result;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// defaults is read only by channels in Reset mode.
	/// </summary>
	public void ApplyTransformation(Transform transform, TransformInfo defaults = default)
	{
		switch (PositionType)
		{
			case TransformationType.Setting:
			// Position and rotation are set in world space; scale uses localScale.
			transform.position = Offset.Position;
			break;
			case TransformationType.Adding:
			transform.position += Offset.Position;
			break;
			case TransformationType.Reset:
			transform.position = defaults.Position;
			break;
		}
		switch (RotationType)
		{
			case TransformationType.Setting:
			transform.rotation = Offset.Rotation;
			break;
			case TransformationType.Adding:
			// Post-multiplying applies the offset rotation in the object's local frame.
			transform.rotation *= Offset.Rotation;
			break;
			case TransformationType.Reset:
			transform.rotation = defaults.Rotation;
			break;
		}
		switch (ScaleType)
		{
			case TransformationType.Setting:
			transform.localScale = Offset.Scale;
			break;
			case TransformationType.Adding:
			transform.localScale += Offset.Scale;
			break;
			case TransformationType.Reset:
			transform.localScale = defaults.Scale;
			break;
		}
	}

	/// <summary>
	/// Only channels the other instance has set are copied, and its offset replaces this one rather
	/// than adding to it. For example, merging a Reset position copies both the mode and that
	/// instance's stored position.
	/// </summary>
	public void MergeWith(NodeTransformation transformation)
	{
		if (transformation.PositionType != TransformationType.None)
		{
			PositionType = transformation.PositionType;
			Offset.Position = transformation.Offset.Position;
		}
		if (transformation.RotationType != TransformationType.None)
		{
			RotationType = transformation.RotationType;
			Offset.Rotation = transformation.Offset.Rotation;
		}
		if (transformation.ScaleType != TransformationType.None)
		{
			ScaleType = transformation.ScaleType;
			Offset.Scale = transformation.Offset.Scale;
		}
	}
}
