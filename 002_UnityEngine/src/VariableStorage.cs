/*
 * Holds named Yarn values in a dictionary for one storage scope, and mirrors them into a
 * serializable list around Unity serialization. The static helpers take names such as "$CC.Mood"
 * and strip one leading '$'. They then ask VariableStorageManager.GetStorageFromName which storage
 * the prefix before the dot selects, or the global one when there is no dot. Finally they call the
 * matching instance method on that storage with the remaining name.
 */
using Yarn;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class VariableStorage : IVariableStorage, ISerializationCallbackReceiver
{
    /// <summary>
    /// Name and value pair used as the serializable form of one dictionary entry, since Unity does
    /// not serialize Dictionary fields.
    /// </summary>
    [Serializable]
    public struct Variable
    {
        public string Name;
        public Value Value;

        public Variable(string name, Value value) 
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// The store used at runtime; SerializedVariables is only filled during OnBeforeSerialize and
    /// is emptied again after deserialization.
    /// </summary>
    private Dictionary<string, Value> Variables = new Dictionary<string, Value>();

    [SerializeField] private List<Variable> SerializedVariables = new List<Variable>();

    // property
    public List<string> VariableNames
    {
        get
        {
            // Builds a fresh list on each call, so callers may change it without touching the
            // stored variables.
            var variableNames = new List<string>();
            foreach (var variable in Variables.Keys) {
                variableNames.Add(variable);
            }
            return variableNames;
        }
    }

    public IEnumerable<KeyValuePair<string, Value>> AllVariables
    {
        // Exposes the live dictionary itself, so enumeration reflects later changes and fails if
        // the storage is modified mid-loop.
        get { return Variables; }
    }
    public int Count
    {
        get { return Variables.Count; }
    }
    public int SerializedVariableCount
    {
        // Nonzero only between OnBeforeSerialize and the next OnAfterDeserialize or Clear.
        get { return SerializedVariables.Count; }
    }

    /// Erase all variables that are stored.
    public virtual void Clear()
    {
        Variables.Clear();
        SerializedVariables.Clear();
    }

    /// Returns true if the variable has been stored before.
    public virtual bool Contains(string variableName)
    {
        return Variables.ContainsKey (variableName);
    }

    public virtual Value GetValue(string variableName) 
	{
        // A missing name leaves value at its default, null for this reference type, unlike
        // TryGetValue, which hands back a new Value.
        Variables.TryGetValue(variableName, out Value value);
        return value;
	}
    
    public virtual bool TryGetValue(string variableName, out Value outVal) 
	{
		bool success = Variables.TryGetValue(variableName, out outVal);
        if (!success) outVal = new Value();
        return success;
	}

    public virtual void SetValue(string variableName, Value value) 
	{
        SetValue(variableName, value, true);
	}
    
    public virtual void SetValue(string variableName, Value value, bool serializeVariable) 
	{
        // An existing entry keeps its Value object and has its contents updated through CopyFrom,
        // so anything holding that object sees the change. A new name gets a new Value built from
        // the argument rather than the argument itself.
        if (Variables.TryGetValue(variableName, out Value oldValue)) {
            oldValue.CopyFrom(value);
        }
        else {
            var newValue = new Value(value);
            Variables.Add(variableName, newValue);
        }
	}

    /// Removes the variable if it has been stored
    public virtual void RemoveValue(string variableName, bool includeSerialized = true)
    {
        if (Variables.TryGetValue(variableName, out Value oldValue)) 
        {
            Variables.Remove(variableName);
        }
    }

    /// Unity callback
    public virtual void OnBeforeSerialize()
    {
        // Push variables into serialized field
        SerializedVariables.Clear();
        foreach (var keyVal in Variables) {
            SerializedVariables.Add(new Variable(keyVal.Key, keyVal.Value));
        }
    }

    /// Unity callback
    public virtual void OnAfterDeserialize()
    {
        // Push serialized fields into variables
        Variables.Clear();
        foreach (var variable in SerializedVariables) {
            // The indexer rather than Add lets a repeated name overwrite the earlier entry instead
            // of throwing.
            Variables[variable.Name] = variable.Value;
        }
        SerializedVariables.Clear();
    }

    public static Value GetVariable(string variableName) {
        // Empty names yield a new Value, but an unknown storage prefix yields null through the
        // null-conditional call.
        if (string.IsNullOrEmpty(variableName)) return new Value();
        if (variableName[0] == '$') {
            variableName = variableName.Remove(0, 1);
        }
        // E.g. "$CC.Mood" arrives here as "CC.Mood". The manager swaps "CC" for the value of
        // CurrentCharacter, returns the storage registered under that name, and rewrites
        // variableName to "Mood".
        var storage = VariableStorageManager.GetStorageFromName(variableName, out variableName);
        return storage?.GetValue(variableName);
    }
    public static bool TryGetVariable(string variableName, out Value var) {
        // Clean up variable name
        if (string.IsNullOrEmpty(variableName)) {
            var = new Value();
            return false;
        }
        // Remove any $ at the start
        if (variableName[0] == '$') {
            variableName = variableName.Remove(0, 1);
        }
        // Get the variable out of the correct collection
        var storage = VariableStorageManager.GetStorageFromName(variableName, out variableName);
        if (storage == null) {
            var = new Value();
            return false;
        }
        return storage.TryGetValue(variableName, out var);
    }
    public static void SetVariable(string variableName, Value value, bool serializeVariable = true) {
        // Clean variable name
        if (string.IsNullOrEmpty(variableName)) return;
        if (variableName[0] == '$') {
            variableName = variableName.Remove(0, 1);
        }
        // If value is a variable, lookup the var name of the value
        if (value != null && value.type == Value.Type.Variable) {
            string referencedName = value.variableName;
            // Set value = the value of the variable's name
            value = GetVariable(referencedName);
            if (value == null) throw new System.MemberAccessException("No variable set with name: " + referencedName);
        }
        // Get the variable in the appropriate dictionary
        var storage = VariableStorageManager.GetStorageFromName(variableName, out variableName);
        storage?.SetValue(variableName, value, serializeVariable);
    }
    public static void RemoveVariable(string variableName) {
        if (string.IsNullOrEmpty(variableName)) return;
        if (variableName[0] == '$') {
            variableName = variableName.Remove(0, 1);
        }
        var storage = VariableStorageManager.GetStorageFromName(variableName, out variableName);
        storage?.RemoveValue(variableName);
    }
}
