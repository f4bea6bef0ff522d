/*
 * When an event arrives, compares a Yarn variable against a fixed value and dispatches EventOnTrue
 * or EventOnFalse on this GameObject. YarnComparison bundles the value, the operator and the
 * variable name, and Evaluate reads the variable from VariableStorage.
 */
using UnityEngine;

public class DispatchYarnConditionalEventOnEvent : OnEvent {
	public Yarn.Value Value = new Yarn.Value(true);
	public YarnComparison.ComparisonType Comparison = YarnComparison.ComparisonType.EqualTo;
	public string VariableName;
	/// <summary>
	/// When the variable is missing, true compares against a blank value of the same type instead
	/// of making the condition false.
	/// </summary>
	public bool UseDefaultIfNotFound = true;
	public Events EventOnTrue = (Events) "ConditionTrue";
	public Events EventOnFalse = (Events) "ConditionFalse";
	public override void OnEventFunc(EventData data) {
		YarnComparison condition = new YarnComparison(Value, Comparison, VariableName);
		if (condition.Evaluate(UseDefaultIfNotFound)) {
			EventSystem.DispatchEvent(gameObject, EventOnTrue);
		}
		else {
			EventSystem.DispatchEvent(gameObject, EventOnFalse);
		}
	}
}

[System.Serializable]
public struct YarnComparison {
	[System.Serializable]
	public enum ComparisonType {
		LessThan,
		LessThanOrEqualTo,
		EqualTo,
		NotEqualTo,
		GreaterThanOrEqualTo,
		GreaterThan
	}

	public Yarn.Value Value;
	public ComparisonType Comparison;
	public string VariableName;

	public YarnComparison(Yarn.Value val, ComparisonType comp, string variableName) {
		Value = val;
		Comparison = comp;
		VariableName = variableName;
	}

	public bool Evaluate(bool useDefaultIfNotFound = true) {
		Yarn.Value toCheck;
		if (!VariableStorage.TryGetVariable(VariableName, out toCheck)) {
			// Logs every known variable name to help spot a misspelt VariableName.
			Debug.LogWarning("Comparing to non-existant variable: " + VariableName);
			Debug.LogWarning("Available variables:\n" + VariableStorageManager.VariableNamesString);
			if (useDefaultIfNotFound) {
				// Only the type is copied, so a missing variable compares as a new Yarn.Value of
				// Value's type.
				toCheck = new Yarn.Value() { type = Value.type };
			}
			else {
				return false;
			}
		}

		// The stored variable is the left operand, so LessThan is true when it is below Value.
		switch (Comparison) {
			case ComparisonType.LessThan:
				return toCheck < Value;
			case ComparisonType.LessThanOrEqualTo:
				return toCheck <= Value;
			case ComparisonType.EqualTo:
				return Value.Equals(toCheck);
			case ComparisonType.NotEqualTo:
				return !Value.Equals(toCheck);
			case ComparisonType.GreaterThanOrEqualTo:
				return toCheck >= Value;
			case ComparisonType.GreaterThan:
				return toCheck > Value;
		}
		// Reached only for an int cast to ComparisonType outside the six named members.
		return false;
	}
}
