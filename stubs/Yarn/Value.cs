// Stand-in for the Yarn Spinner runtime (Yarn): the dynamically typed script value.
using System;
using System.Globalization;

namespace Yarn
{
    /// <summary>
    /// A script value: a number, string, bool, variable reference or null. The data lives in public
    /// fields so Unity serialization can store it.
    /// </summary>
    [Serializable]
    public class Value
    {
        public enum Type { Number, String, Bool, Variable, Null }

        public Type type = Type.Null;
        public float numberValue;
        public string stringValue;
        public bool boolValue;
        public string variableName;

        /// <summary>A Null value.</summary>
        public Value()
        {
        }

        /// <summary>Wraps a bool, string or number; null gives Null and another Value is copied.</summary>
        public Value(object value)
        {
            switch (value)
            {
                case null:
                    break;
                case Value other:
                    CopyFrom(other);
                    break;
                case string s:
                    type = Type.String;
                    stringValue = s;
                    break;
                case bool b:
                    type = Type.Bool;
                    boolValue = b;
                    break;
                case IConvertible number:
                    type = Type.Number;
                    numberValue = Convert.ToSingle(number, CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new ArgumentException("Cannot make a Value from " + value.GetType());
            }
        }

        /// <summary>The type name: "Number", "String", "Bool", "Variable" or "Null".</summary>
        public string typeString => type.ToString();

        public bool AsBool => type switch
        {
            Type.Number => numberValue != 0 && !float.IsNaN(numberValue),
            Type.String => !string.IsNullOrEmpty(stringValue),
            Type.Bool => boolValue,
            _ => false
        };

        /// <summary>The number, 1/0 for bools, the parsed text of a numeric string, else 0.</summary>
        public float AsNumber => float.IsNaN(Num()) ? 0 : Num();

        public string AsString => type switch
        {
            Type.Number => numberValue.ToString(CultureInfo.InvariantCulture),
            Type.String => stringValue ?? "",
            Type.Bool => boolValue ? "true" : "false",
            Type.Variable => variableName ?? "",
            _ => ""
        };

        // The numeric view used for mixed-type comparisons; NaN when there is none.
        private float Num() => type switch
        {
            Type.Number => numberValue,
            Type.Bool => boolValue ? 1 : 0,
            Type.Null => 0,
            Type.String when string.IsNullOrEmpty(stringValue) => 0,
            Type.String when float.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) => f,
            _ => float.NaN
        };

        /// <summary>Copies other into this object, keeping its identity.</summary>
        public void CopyFrom(Value other)
        {
            type = other.type;
            numberValue = other.numberValue;
            stringValue = other.stringValue;
            boolValue = other.boolValue;
            variableName = other.variableName;
        }

        /// <summary>
        /// Values of one type compare their data; values of different types compare as numbers, so
        /// Null equals 0, false and "" and a non-numeric string equals no other type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Value other))
            {
                return false;
            }
            if (type != other.type)
            {
                return Num() == other.Num();
            }
            return type switch
            {
                Type.Number => numberValue == other.numberValue,
                Type.Bool => boolValue == other.boolValue,
                Type.Null => true,
                _ => AsString == other.AsString
            };
        }

        public override int GetHashCode() => float.IsNaN(Num()) ? AsString.GetHashCode() : Num().GetHashCode();

        public override string ToString() => AsString;

        private static bool BothStrings(Value a, Value b) => a.type == Type.String && b.type == Type.String;

        public static bool operator <(Value a, Value b) =>
            BothStrings(a, b) ? string.CompareOrdinal(a.stringValue, b.stringValue) < 0 : a.Num() < b.Num();

        public static bool operator >(Value a, Value b) =>
            BothStrings(a, b) ? string.CompareOrdinal(a.stringValue, b.stringValue) > 0 : a.Num() > b.Num();

        public static bool operator <=(Value a, Value b) =>
            BothStrings(a, b) ? string.CompareOrdinal(a.stringValue, b.stringValue) <= 0 : a.Num() <= b.Num();

        public static bool operator >=(Value a, Value b) =>
            BothStrings(a, b) ? string.CompareOrdinal(a.stringValue, b.stringValue) >= 0 : a.Num() >= b.Num();

        /// <summary>Concatenates when either side is a string, else adds the numbers.</summary>
        public static Value operator +(Value a, Value b) =>
            a.type == Type.String || b.type == Type.String ? new Value(a.AsString + b.AsString) : new Value(a.AsNumber + b.AsNumber);

        public static Value operator -(Value a, Value b) => new Value(a.AsNumber - b.AsNumber);
        public static Value operator *(Value a, Value b) => new Value(a.AsNumber * b.AsNumber);
        public static Value operator /(Value a, Value b) => new Value(a.AsNumber / b.AsNumber);
        public static Value operator %(Value a, Value b) => new Value(a.AsNumber % b.AsNumber);
        public static Value operator -(Value a) => new Value(-a.AsNumber);
    }
}
