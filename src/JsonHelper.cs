/*
 * Pretty-prints a JSON string in one pass. It adds newlines and four-space indents around brackets
 * and commas and a space after colons, and leaves text inside quoted strings as it is, using
 * Extensions.ForEach to write the indent repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal class JsonHelper
{
    private const string INDENT_STRING = "    ";
    /// <summary>
    /// Input is not validated, and any whitespace already in it is copied as is. For {"a":[1,2]},
    /// the line "a": [ is one level in, 1, and 2 are two levels in, and each closing bracket goes
    /// back out on its own line.
    /// </summary>
    public static string FormatJson(string str)
    {
        var indent = 0;
        var quoted = false;
        var sb = new StringBuilder();
        for (var i = 0; i < str.Length; i++)
        {
            var ch = str[i];
            switch (ch)
            {
                case '{':
                case '[':
                    sb.Append(ch);
                    if (!quoted)
                    {
                        sb.AppendLine();
                        Enumerable.Range(0, ++indent).ForEach(item => sb.Append(INDENT_STRING));
                    }
                    break;
                case '}':
                case ']':
                    if (!quoted)
                    {
                        sb.AppendLine();
                        // A closing bracket with no opener makes indent negative, and
                        // Enumerable.Range then throws ArgumentOutOfRangeException.
                        Enumerable.Range(0, --indent).ForEach(item => sb.Append(INDENT_STRING));
                    }
                    sb.Append(ch);
                    break;
                case '"':
                    sb.Append(ch);
                    bool escaped = false;
                    // Counts the backslashes just before the quote. An odd run such as \" escapes
                    // it, while an even run such as \\" lets it open or close a string.
                    var index = i;
                    while (index > 0 && str[--index] == '\\')
                        escaped = !escaped;
                    if (!escaped)
                        quoted = !quoted;
                    break;
                case ',':
                    sb.Append(ch);
                    if (!quoted)
                    {
                        sb.AppendLine();
                        Enumerable.Range(0, indent).ForEach(item => sb.Append(INDENT_STRING));
                    }
                    break;
                case ':':
                    sb.Append(ch);
                    if (!quoted)
                        sb.Append(" ");
                    break;
                default:
                    sb.Append(ch);
                    break;
            }
        }
        return sb.ToString();
    }

}
internal static class Extensions
{
    public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
    {
        foreach (var i in ie)
        {
            action(i);
        }
    }
}
