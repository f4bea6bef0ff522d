/*
 * Turns an object graph into JSON text by recursive reflection, optionally indented four spaces
 * per nesting level. Serialize starts Write at depth 0, and Write chooses a form from the value's
 * runtime type. Separate, Close and NewLine place commas and line breaks, so arrays and objects
 * are laid out the same way.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Json
{
    /// <summary>
    /// Writes objects as JSON: public instance fields under their declared names, nested objects
    /// and structs, arrays and lists, strings, numbers and bools.
    /// </summary>
    public static class JsonParser
    {
        public static string Serialize(object obj, bool pretty)
        {
            var builder = new StringBuilder();
            Write(builder, obj, pretty, 0);
            return builder.ToString();
        }

        static void Write(StringBuilder builder, object value, bool pretty, int depth)
        {
            bool first = true;
            switch (value)
            {
                case null:
                    builder.Append("null");
                    break;
                // Strings and chars both become quoted, escaped JSON strings.
                case string or char:
                    WriteString(builder, value.ToString());
                    break;
                case bool b:
                    builder.Append(b ? "true" : "false");
                    break;
                // Only primitive types reach here, since bool and char were matched above.
                // Invariant culture keeps 1.5 as "1.5" in every locale.
                case IFormattable number when value.GetType().IsPrimitive:
                    builder.Append(number.ToString(null, CultureInfo.InvariantCulture));
                    break;
                // Must come after the string case, because a string is also IEnumerable. Each
                // element is written one level deeper.
                case IEnumerable items:
                    builder.Append('[');
                    foreach (var item in items)
                    {
                        Separate(builder, ref first, pretty, depth + 1);
                        Write(builder, item, pretty, depth + 1);
                    }
                    Close(builder, first, pretty, depth, ']');
                    break;
                // Any other class or struct becomes an object built from its public instance
                // fields. Properties and non-public fields are left out.
                default:
                    builder.Append('{');
                    foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        Separate(builder, ref first, pretty, depth + 1);
                        WriteString(builder, field.Name);
                        builder.Append(pretty ? ": " : ":");
                        Write(builder, field.GetValue(value), pretty, depth + 1);
                    }
                    Close(builder, first, pretty, depth, '}');
                    break;
            }
        }

        /// <summary>
        /// Puts a comma before every element except the first, then, when pretty, starts an
        /// indented new line.
        /// </summary>
        static void Separate(StringBuilder builder, ref bool first, bool pretty, int depth)
        {
            if (!first)
            {
                builder.Append(',');
            }
            first = false;
            NewLine(builder, pretty, depth);
        }

        /// <summary>
        /// An empty array or object closes at once as [] or {}. Otherwise the bracket goes on a new
        /// line at the parent's depth.
        /// </summary>
        static void Close(StringBuilder builder, bool empty, bool pretty, int depth, char bracket)
        {
            if (!empty)
            {
                NewLine(builder, pretty, depth);
            }
            builder.Append(bracket);
        }

        static void NewLine(StringBuilder builder, bool pretty, int depth)
        {
            if (pretty)
            {
                // Depth 2 gives a newline and eight spaces.
                builder.Append('\n').Append(' ', depth * 4);
            }
        }

        static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
