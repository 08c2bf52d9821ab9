/*
 * Reads simple CSV text into objects. The header row is matched to T's public properties by name,
 * ignoring case, and each later row fills a new T. SplitLine handles the quoting and escaping of
 * both the header and the rows.
 */
using System.Reflection;
using System.Text;

namespace Elnebex.Utils;

/// <summary>Reads a CSV whose first row names the properties of T.</summary>
public static class MiniCsv
{
    public static IEnumerable<T> Read<T>(TextReader reader, char separator, char quote, char escape) where T : new()
    {
        var header = reader.ReadLine();
        if (header == null)
        {
            yield break;
        }
        // A header name with no matching property gives null, and its column is skipped.
        var properties = SplitLine(header, separator, quote, escape)
            .Select(name => typeof(T).GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
            .ToArray();

        // Rows are read lazily, one per enumeration step; blank lines are skipped, and extra or
        // missing fields are ignored.
        while (reader.ReadLine() is { } line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            var item = new T();
            var fields = SplitLine(line, separator, quote, escape);
            for (var i = 0; i < fields.Count && i < properties.Length; i++)
            {
                // Convert.ChangeType turns the text into the property type using the current
                // culture, and a value that can't convert throws.
                properties[i]?.SetValue(item, Convert.ChangeType(fields[i], properties[i]!.PropertyType));
            }
            yield return item;
        }
    }

    /// <summary>Splits one line: quoted fields may hold the separator; the escape character takes the next one as is.</summary>
    public static List<string> SplitLine(string line, char separator, char quote, char escape)
    {
        var fields = new List<string>();
        var current = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            // The escape char takes the next char literally, even a quote or separator; as the
            // last char of the line it is handled like any other char.
            if (c == escape && i + 1 < line.Length)
            {
                current.Append(line[++i]);
            }
            else if (c == quote)
            {
                // Quote chars are dropped and toggle quoting: a,"b,c",d splits into a, then b,c,
                // then d.
                quoted = !quoted;
            }
            else if (c == separator && !quoted)
            {
                fields.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }
        // The last field is always added, so an empty line gives one empty field.
        fields.Add(current.ToString());
        return fields;
    }
}
