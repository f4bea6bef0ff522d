using System.Collections.Generic;
using System;
using UnityEngine;

public class VariableStorageManager : MonoBehaviour, Yarn.IVariableStorage
{
    public static VariableStorageManager Instance;

    /// <summary>
    /// Lists each registered holder name followed by its variable names indented with a tab, one
    /// per line. Only holders registered so far appear; the global storage is listed only if it was
    /// registered under a name.
    /// </summary>
    public static string VariableNamesString
    {
        get
        {
            string info = "";
            foreach (string storageName in VariableStorageManager.VariableHolders.Keys)
            {
                info += storageName + "\n";
                foreach (string variableName in VariableStorageManager.VariableHolders[storageName].VariableNames)
                {
                    info += "\t" + variableName + "\n";
                }
            }
            return info;

        }
    }

    /// <summary>
    /// Global variables are owned by WorldManager, so reads and writes here go straight through to
    /// it rather than to a copy.
    /// </summary>
    public VariableStorage GlobalVariables {
        get {
            return WorldManager.Instance.GlobalVariables;
        }
        set {
            WorldManager.Instance.GlobalVariables = value;
        }
    }
    /// <summary>
    /// Static, so registrations outlive this component and are shared by every instance;
    /// registering a name again replaces the earlier storage.
    /// </summary>
    static Dictionary<string, VariableStorage> VariableHolders = new Dictionary<string, VariableStorage>();
    static Dictionary<string, YarnArrayStorage> YarnArrayHolders = new Dictionary<string, YarnArrayStorage>();

    public void Awake()
    {
        // The latest component to wake becomes the instance; the static lookups below do not
        // depend on it.
        Instance = this;
    }

    /// <summary>
    /// Clears only the global variables and global arrays; storages registered under other names
    /// keep their values.
    /// </summary>
    public void Clear()
    {
        GlobalVariables.Clear();
        WorldManager.Instance.YarnArrays.Clear();
    }

    /// <summary>
    /// Yarn calls reach the static lookup, so a "$Holder.Name" variable is routed to that holder's
    /// storage.
    /// </summary>
    public Yarn.Value GetValue(string variableName)
    {
        return VariableStorage.GetVariable(variableName);
    }

    public void SetValue(string variableName, Yarn.Value value)
    {
        VariableStorage.SetVariable(variableName, value);
    }

    // Return the appropriate dictionary from a given "$X.VAR_NAME" name and return "VAR_NAME" as varName
    // If no prefix is found, return the default settings storage.
    public static VariableStorage GetStorageFromName(string name, out string varName)
    {
        // Only the first two parts are used: "Bob.Mood.Extra" resolves to holder "Bob" and
        // variable "Mood", and the rest is dropped.
        string[] parts = name.Split('.');
        // If no '.' found, return the default cache.
        if (parts.Length == 1) {
            varName = name;
            return WorldManager.Instance.GlobalVariables;
        }
        VariableStorage storage;
        // Get the character name if we're using the "current character" variable
        if (parts[0] == "CC") {
            Yarn.Value currentChar;
            if (VariableStorage.TryGetVariable("CurrentCharacter", out currentChar)) {
                parts[0] = currentChar.AsString;
            } else {
                Debug.LogError("Failed to find CurrentCharacter.");
            }
        }
        // Get the var name
        varName = parts[1];
        // A miss triggers one re-registration and one retry. If it still misses, null is returned,
        // and callers that do not check for null will throw.
        if (!VariableHolders.TryGetValue(parts[0], out storage)) {
            // If variable holders haven't been registered yet, register them
            // Then try to find the variable holder again
            WorldManager.Instance.RegisterVariableHolders();

            if (!VariableHolders.TryGetValue(parts[0], out storage)) {
                Debug.Log($"Could not find a variable storage with name: {parts[0]}");
            }
        }
        return storage;
    }

    /// <summary> Same as GetStorageFromName but with YarnArrays </summary>
    public static YarnArrayStorage GetYarnArrayStorageFromName(string name, out string varName)
    {
        // Remove $ from the front of yarn arrays
        if (name[0] == '$') {
            name = name.Remove(0, 1);
        }

        string[] parts = name.Split('.');
        // If no '.' found, return the default cache.
        if (parts.Length == 1) {
            varName = name;
            return WorldManager.Instance.YarnArrays;
        }
        YarnArrayStorage storage;
        // Get the character name if we're using the "current character" variable
        if (parts[0] == "CC") {
            Yarn.Value currentChar;
            if (VariableStorage.TryGetVariable("CurrentCharacter", out currentChar)) {
                parts[0] = currentChar.AsString;
            }
        }
        // Get the var name
        varName = parts[1];
        if (!YarnArrayHolders.TryGetValue(parts[0], out storage)) {
            // If variable holders haven't been registered yet, register them
            // Then try to find the variable holder again
            WorldManager.Instance.RegisterVariableHolders();

            if (!YarnArrayHolders.TryGetValue(parts[0], out storage)) {
                Debug.Log($"Could not find a variable storage with name: {parts[0]}");
            }
        }

        return storage;
    }

    public static void RegisterVariableHolder(string holderName, VariableStorage storage)
    {
        VariableHolders[holderName] = storage;
    }

    public static bool TryGetVariableHolder(string holderName, out VariableStorage storage)
    {
        return VariableHolders.TryGetValue(holderName, out storage);
    }

    public static void RegisterYarnArrayHolder(string holderName, YarnArrayStorage storage)
    {
        YarnArrayHolders[holderName] = storage;
    }
    
    public static bool TryGetYarnArrayHolder(string holderName, out YarnArrayStorage storage)
    {
        return YarnArrayHolders.TryGetValue(holderName, out storage);
    }
}
