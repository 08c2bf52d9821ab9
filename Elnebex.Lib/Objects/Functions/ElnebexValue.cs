/*
 * Holds a function's typed values and reads them back in the forms the rest of the code needs. A
 * value stores its payload as a plain object, which is a JsonElement after deserialization.
 * AsString gives lowercase "true"/"false" for bools and invariant-culture text for numbers, so 1.5
 * becomes "1.5". AsNumber also accepts text that parses as a number. ElnebexValueMap builds its
 * keyed lookups on these two conversions.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Elnebex.Lib.Interfaces;

namespace Elnebex.Lib.Objects.Functions;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ElnebexType
{
    String,
    Integer,
    Float,
    Bool,
    Seed,
    Enum,
    Image,
    StringList,
    IntList,
}

/// <summary>A typed value of a function input or output.</summary>
public class ElnebexValue
{
    /// <summary>
    /// Nothing here keeps Type and Value in agreement: TryGetStringOrEnum looks at Type, while
    /// AsString and AsNumber look only at Value.
    /// </summary>
    public ElnebexType Type { get; set; }

    /// <summary>string, long, double, bool, IElnebexImage or a list; a JsonElement when read from JSON.</summary>
    public object? Value { get; set; }

    /// <summary>
    /// Each factory sets the matching Type; Seed stores a long just as Integer does but keeps its
    /// own Type.
    /// </summary>
    public static ElnebexValue String(string value) => new() { Type = ElnebexType.String, Value = value };
    public static ElnebexValue Integer(long value) => new() { Type = ElnebexType.Integer, Value = value };
    public static ElnebexValue Float(double value) => new() { Type = ElnebexType.Float, Value = value };
    public static ElnebexValue Bool(bool value) => new() { Type = ElnebexType.Bool, Value = value };
    public static ElnebexValue Seed(long value) => new() { Type = ElnebexType.Seed, Value = value };
    public static ElnebexValue Image(IElnebexImage value) => new() { Type = ElnebexType.Image, Value = value };

    /// <summary>The value as text, as it is sent in a form field.</summary>
    public string? AsString() => Value switch
    {
        null => null,
        string s => s,
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        JsonElement { ValueKind: JsonValueKind.String } e => e.GetString(),
        _ => Value.ToString(),
    };

    /// <summary>The value as a number, when it is one or is text that parses as one.</summary>
    public double? AsNumber() => Value switch
    {
        long l => l,
        int i => i,
        double d => d,
        JsonElement { ValueKind: JsonValueKind.Number } e => e.GetDouble(),
        _ => double.TryParse(AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null,
    };
}

/// <summary>Named values: the inputs of a job.</summary>
public class ElnebexValueMap : Dictionary<string, ElnebexValue>
{
    public string? GetAsString(string key) => TryGetValue(key, out var v) ? v.AsString() : null;

    public long? GetAsInteger(string key)
    {
        // Fractions are cut toward zero, so 3.9 gives 3 and -3.9 gives -3; a missing key or a
        // non-number gives null.
        return TryGetValue(key, out var v) && v.AsNumber() is { } d ? (long)d : null;
    }

    public bool TryGetNumeric(string key, out double value)
    {
        value = 0;
        // value stays 0 whenever false is returned.
        if (!TryGetValue(key, out var v) || v.AsNumber() is not { } d)
        {
            return false;
        }
        value = d;
        return true;
    }

    public bool TryGetStringOrEnum(string key, out string value)
    {
        value = "";
        // Needs Type to be String or Enum, so an Integer holding 4 fails even though its text is
        // "4".
        if (!TryGetValue(key, out var v) || v.Type is not (ElnebexType.String or ElnebexType.Enum) || v.AsString() is not { } s)
        {
            return false;
        }
        value = s;
        return true;
    }

    /// <summary>
    /// Builds a new dictionary over the same ElnebexValue objects. Adding or removing keys leaves
    /// the source alone, but changing a value's properties shows in both maps.
    /// </summary>
    public ElnebexValueMap CopyShallow()
    {
        var copy = new ElnebexValueMap();
        foreach (var (key, value) in this)
        {
            copy[key] = value;
        }
        return copy;
    }
}
