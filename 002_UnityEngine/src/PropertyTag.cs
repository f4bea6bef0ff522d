/// <summary>
/// A custom tag whose text is read through a Property&lt;string&gt; getter on every GetFullTag
/// call.
/// </summary>
public class PropertyTag : ICustomTag {
	
	private Property<string> ReplacementProperty;
	public string ActualName {
		get => ReplacementProperty.Get();
		set => ReplacementProperty.Set(value);
	}

	public PropertyTag(Property<string> prop) {
		ReplacementProperty = prop;
	}

	public string GetFullTag() {
		return ActualName;
	}
}
