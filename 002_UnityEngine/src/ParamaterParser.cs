/*
 * Converts text parameters into colours, bools, floats, ints, strings and Vector3s. When a value
 * won't parse it logs a warning and returns null. The Tagged variants split "name=value" at the
 * first '=' and parse only the value part, and Name gives the lowercased, trimmed name. Numbers
 * are read with the invariant culture, so '.' is always the decimal point.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class ParamaterParser
{
    static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
    /// <summary>
    /// There is no thousands separator or decimal point: " -12 " parses, but "1,000" and "1.0" do
    /// not.
    /// </summary>
    const NumberStyles IntStyle =
            NumberStyles.AllowLeadingSign |
            NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite;
    /// <summary>
    /// Exponents are accepted, so "1.5e3" gives 1500.
    /// </summary>
    const NumberStyles FloatStyle =
            NumberStyles.AllowExponent |
            NumberStyles.AllowDecimalPoint |
            NumberStyles.AllowLeadingSign |
            NumberStyles.AllowLeadingWhite |
            NumberStyles.AllowTrailingWhite;

    /// <summary>
    /// Matches three signed decimals, separated by commas, inside parentheses, with spaces allowed
    /// around each part. "(1, -2.5, 3.)" matches, while ".5" or exponent forms do not.
    /// </summary>
    static Regex Vector3Regex = new Regex(
        @"^\s*\(\s*([+-]?[0-9]+\.?[0-9]*)\s*,\s*([+-]?[0-9]+\.?[0-9]*)\s*,\s*([+-]?[0-9]+\.?[0-9]*)\s*\)\s*$");


    static (string, string) Parts(string input)
    {
        string[] split = input.Split('=');
        // No '=' gives the whole input as the name and a null value. Later '=' signs are rejoined
        // into the value, so "a=b=c" gives ("a", "b=c").
        return split.Count() == 1
            ? (input, null)
            : (split[0], string.Join("=", split.Skip(1)));
    }


    public static Color? AsColor(string input)
    {
        if (ColorUtility.TryParseHtmlString(input, out var color))
            return color;
        Debug.LogWarning("Unable to parse as color: " + input);
        return null;
    }

    public static bool? AsBool(string input)
    {
        if (bool.TryParse(input, out var boolean))
            return boolean;
        Debug.LogWarning("Unable to parse as bool: " + input);
        return null;
    }

    public static float? AsFloat(string input)
    {
        if (float.TryParse(input, FloatStyle, Culture, out var value))
            return value;
        Debug.LogWarning("Unable to parse as float: " + input);
        return null;
    }

    public static string AsString(string input)
    {
        return input;
    }

    public static int? AsInt(string input)
    {
        if (int.TryParse(input, IntStyle, Culture, out int value))
            return value;
        Debug.LogWarning("Unable to parse as int: " + input);
        return null;
    }

    public static Vector3? AsVector3(string input)
    {
        var vector = new Vector3();
        var match = Vector3Regex.Match(input);
        if (match.Success)
        {
            for (int i = 0; i < 3; i++)
            {
                // Capture group 1 to 3 holds the x, y and z component text.
                var value = AsFloat(match.Groups[i + 1].Value);
                if (value == null) return null;
                vector[i] = value.Value;
            }
            return vector;
        }

        Debug.LogWarningFormat("Attempted to parse invalid vector '{0}'", input);
        return null;
    }

    public static string Name(string input)
    {
        var parts = Parts(input);
        // "  Speed=3" gives "speed".
        return parts.Item1.ToLower(Culture).Trim();
    }

    public static Color? AsColorTagged(string input)
    {
        return AsColor(Parts(input).Item2);
    }

    public static bool? AsBoolTagged(string input)
    {
        var data = Parts(input);
        // A bare name counts as true: "loop" gives true, and "loop=false" gives false.
        return data.Item2 != null ? AsBool(data.Item2) : true;
    }

    public static float? AsFloatTagged(string input)
    {
        return AsFloat(Parts(input).Item2);
    }

    public static string AsStringTagged(string input)
    {
        return AsString(Parts(input).Item2);
    }

    public static int? AsIntTagged(string input)
    {
        return AsInt(Parts(input).Item2);
    }

    public static bool IsFloat(string input)
    {
        // Uses the same rules as AsFloat but logs nothing.
        return float.TryParse(input, FloatStyle, Culture, out var value);
    }

    public static void Test()
    {
        // Only logs a message and runs no checks.
        Debug.Log("Ran ParamaterParser tests.");
    }
}
