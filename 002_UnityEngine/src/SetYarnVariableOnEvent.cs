/// <summary>
/// On each event, sets the Yarn variable VariableName to a new value built from Value, passing
/// SerializeVariable along.
/// </summary>
public class SetYarnVariableOnEvent : OnEvent {

	public string VariableName;
	public Yarn.Value Value;
	public bool SerializeVariable = true;

    public override void OnEventFunc(EventData data) {
        VariableStorage.SetVariable(VariableName, new Yarn.Value(Value), SerializeVariable);
	}
}
