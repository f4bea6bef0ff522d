/*
 * Stores Yarn values in PlayerPrefs under two keys per name. VALUE_ holds the data and TYPE_
 * records the Yarn type, so Get can rebuild a Value of the same type. Numbers and bools are both
 * saved with SetFloat.
 */
using UnityEngine;
using Yarn;

/// <summary>
/// Wraps setters and getters of the PlayerPrefs class to include all types defined by yarn while maintaining type.
/// </summary>
public static class PlayerPrefsManager
{
    public static void Set(string name, Value value)
    {
        // Any type other than Number, String or Bool falls through, and nothing is written.
        switch (value.typeString)
        {
            //Prefixes define value type
            case "Number":
                PlayerPrefs.SetFloat("VALUE_" + name, value.AsNumber);
                PlayerPrefs.SetString("TYPE_" + name, "Number");
                break;
            case "String":
                PlayerPrefs.SetString("VALUE_" + name, value.AsString);
                PlayerPrefs.SetString("TYPE_" + name, "String");
                break;
            case "Bool":
                // A bool is saved in numeric form, and Get turns it back into a bool by testing
                // for nonzero.
                PlayerPrefs.SetFloat("VALUE_" + name, value.AsNumber);
                PlayerPrefs.SetString("TYPE_" + name, "Bool");
                break;
        }
    }

    public static Value Get(string name)
    {
        Value value;
        // Only the VALUE_ key is checked for presence. A missing key or an unrecognised TYPE_ tag
        // both give a null Value.
        if (PlayerPrefs.HasKey("VALUE_" + name))
        {
            switch (PlayerPrefs.GetString("TYPE_" + name))
            {
                case "Number":
                    value = new Value(PlayerPrefs.GetFloat("VALUE_" + name));
                    break;
                case "String":
                    value = new Value(PlayerPrefs.GetString("VALUE_" + name));
                    break;
                case "Bool":
                    value = new Value(PlayerPrefs.GetFloat("VALUE_" + name) != 0);
                    break;
                default:
                    value = new Value(null);
                    break;
            }
        }
        else
        {
            value = new Value(null);
        }

        return value;
    }
}
