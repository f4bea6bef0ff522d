/*
 * Routes a save file to the deserializer for its major version, and treats a version as supported
 * only when a deserializer exists for it. The deserializer overwrites WorldManager state, fade
 * controllers and, when its JSON is present, WaybackMachine state from the save data.
 */
using System;
using UnityEngine;

public class VersionManager : MonoBehaviour
{
    public static bool IsVersionSupported(int version)
	{
		return GetDeserializationFunc(version) != null;
	}

	public static void DeserializeSaveFile(SaveGameManager.SaveFileInfo info)
	{
		GetDeserializationFunc(info.FileVersion.MajorVersion)?.Invoke(info);
	}

	private static Action<SaveGameManager.SaveFileInfo> GetDeserializationFunc(int version)
	{
		// Only major version 6 is recognized; any other value returns null, so DeserializeSaveFile
		// then does nothing.
		if(version == 6)
			return DeserializeV4;
		return null;
	}

	private static void DeserializeV4(SaveGameManager.SaveFileInfo info)
	{
		DeserializeGlobalVariables_1(info);
		DeserializeFadeControllers_0(info);
		DeserializeWaybackMachine_0(info);
	}
	
	#region V3

	private static void DeserializeGlobalVariables_1(SaveGameManager.SaveFileInfo info)
	{
		JsonUtility.FromJsonOverwrite(info.WorldManagerJSON, WorldManager.Instance);
	}

	private static void DeserializeFadeControllers_0(SaveGameManager.SaveFileInfo info)
	{
		SerializedBehaviour<FadeController>.DeserializeObjects(info.FadeControllers);
	}
	#endregion

	private static void DeserializeWaybackMachine_0(SaveGameManager.SaveFileInfo info)
    {
		if(!string.IsNullOrEmpty(info.WaybackMachineJSON))
		{
			// FromJsonOverwrite would replace these two references with whatever the JSON holds,
			// so they are kept and restored around it.
			TextSettings settings = WaybackMachine.Instance.TextSettings;
			TextBoxProController textBox = WaybackMachine.Instance.ListenTextBox;
			JsonUtility.FromJsonOverwrite(info.WaybackMachineJSON, WaybackMachine.Instance);
			WaybackMachine.Instance.TextSettings = settings;
			WaybackMachine.Instance.ListenTextBox = textBox;
		}
    }
}
