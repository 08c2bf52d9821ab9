/*
 * Defines the rules that a function input's value must meet, and turns a refusal into a
 * ConstraintError. Each rule kind is read from JSON by its "kind" field and checks one
 * ElnebexValue, returning null to accept it. The extension methods work on a field's whole rule
 * array. Check runs the rules in order and reports the first refusal, the Min and Max helpers read
 * bounds for display, and HumanifyConstraintError gives a readable message.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using Elnebex.Lib.Interfaces;

namespace Elnebex.Lib.Objects.Functions.Constraints;

/// <summary>Why a value was refused. Its name is what the API sends as a field error.</summary>
public enum ConstraintError
{
    Required,
    InvalidType,
    BelowMinimum,
    AboveMaximum,
    TooLong,
    NotAllowedValue,
    ImageTooSmall,
    ImageTooLarge,
    NotSha256,
}

/// <summary>A rule on the values a function input accepts.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(ConstraintIntRange), "int_range")]
[JsonDerivedType(typeof(ConstraintFloatRange), "float_range")]
[JsonDerivedType(typeof(ConstraintImageSize), "image_size")]
[JsonDerivedType(typeof(ConstraintStringLength), "string_length")]
[JsonDerivedType(typeof(ConstraintEnum), "enum")]
[JsonDerivedType(typeof(ConstraintSha256), "sha256")]
public abstract class ElnebexParameterConstraint
{
    /// <summary>Null when the value is accepted.</summary>
    public abstract ConstraintError? Check(ElnebexValue value);

    /// <summary>
    /// Numbers, numeric JSON and text that parses as a number are compared, and anything else is
    /// InvalidType. Bounds are inclusive: with 1..8, 8 passes and the text "12" gives AboveMaximum.
    /// </summary>
    protected static ConstraintError? CheckRange(ElnebexValue value, double min, double max) => value.AsNumber() switch
    {
        null => ConstraintError.InvalidType,
        { } d when d < min => ConstraintError.BelowMinimum,
        { } d when d > max => ConstraintError.AboveMaximum,
        _ => null,
    };
}

public class ConstraintIntRange : ElnebexParameterConstraint
{
    public long MinValue { get; set; }
    public long MaxValue { get; set; }

    /// <summary>
    /// The long bounds are widened to double for the comparison.
    /// </summary>
    public override ConstraintError? Check(ElnebexValue value) => CheckRange(value, MinValue, MaxValue);
}

public class ConstraintFloatRange : ElnebexParameterConstraint
{
    public double MinValue { get; set; }
    public double MaxValue { get; set; }

    public override ConstraintError? Check(ElnebexValue value) => CheckRange(value, MinValue, MaxValue);
}

/// <summary>Bounds of both sides of an image, in pixels.</summary>
public class ConstraintImageSize : ElnebexParameterConstraint
{
    public int Min { get; set; }
    public int Max { get; set; }

    public override ConstraintError? Check(ElnebexValue value)
    {
        // Only an image object passes; a JSON value or text describing an image gives InvalidType.
        if (value.Value is not IElnebexImage image)
        {
            return ConstraintError.InvalidType;
        }
        // The smaller side is checked against Min and the larger against Max. With Min 256 and Max
        // 1024, a 512×2048 image gives ImageTooLarge and a 200×800 image gives ImageTooSmall.
        if (Math.Min(image.Width, image.Height) < Min)
        {
            return ConstraintError.ImageTooSmall;
        }
        return Math.Max(image.Width, image.Height) > Max ? ConstraintError.ImageTooLarge : null;
    }
}

public class ConstraintStringLength : ElnebexParameterConstraint
{
    public int MaxLength { get; set; }

    /// <summary>
    /// A null value counts as length 0, so it always passes; a number is measured by its invariant
    /// text.
    /// </summary>
    public override ConstraintError? Check(ElnebexValue value) =>
        (value.AsString()?.Length ?? 0) > MaxLength ? ConstraintError.TooLong : null;
}

/// <summary>The value must be one of a list (model ids, counts...).</summary>
public class ConstraintEnum : ElnebexParameterConstraint
{
    public string[] Values { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Matches the value's text exactly and case-sensitively: an Integer 4 matches "4", and a null
    /// value is never allowed.
    /// </summary>
    public override ConstraintError? Check(ElnebexValue value) =>
        Values.Contains(value.AsString()) ? null : ConstraintError.NotAllowedValue;
}

/// <summary>An empty value or a SHA256 hash in hexadecimal (a LoRA's identifier).</summary>
public class ConstraintSha256 : ElnebexParameterConstraint
{
    public override ConstraintError? Check(ElnebexValue value)
    {
        // Surrounding whitespace is ignored and hex digits may be upper or lower case; a blank
        // value passes.
        var s = value.AsString()?.Trim() ?? "";
        return s.Length == 0 || (s.Length == 64 && s.All(Uri.IsHexDigit)) ? null : ConstraintError.NotSha256;
    }
}

public static class ConstraintExt
{
    /// <summary>
    /// Returns the first rule of type T, or null when the array is null or holds none.
    /// </summary>
    public static T? Get<T>(this ElnebexParameterConstraint[]? constraints) where T : ElnebexParameterConstraint =>
        constraints?.OfType<T>().FirstOrDefault();

    /// <summary>
    /// An integer range takes precedence over a float range; invariant culture keeps a dot as the
    /// decimal separator, as in "0.5".
    /// </summary>
    public static string? GetMinAsString(this ElnebexParameterConstraint[]? constraints) =>
        constraints.Get<ConstraintIntRange>()?.MinValue.ToString(CultureInfo.InvariantCulture)
        ?? constraints.Get<ConstraintFloatRange>()?.MinValue.ToString(CultureInfo.InvariantCulture);

    public static string? GetMaxAsString(this ElnebexParameterConstraint[]? constraints) =>
        constraints.Get<ConstraintIntRange>()?.MaxValue.ToString(CultureInfo.InvariantCulture)
        ?? constraints.Get<ConstraintFloatRange>()?.MaxValue.ToString(CultureInfo.InvariantCulture);

    /// <summary>The first rule that refuses the value, if any.</summary>
    public static ConstraintError? Check(this ElnebexParameterConstraint[]? constraints, ElnebexValue value) =>
        constraints?.Select(c => c.Check(value)).FirstOrDefault(e => e != null);

    /// <summary>
    /// Values outside the listed cases fall back to the enum name.
    /// </summary>
    public static string HumanifyConstraintError(this ConstraintError error) => error switch
    {
        ConstraintError.Required => "a value is required",
        ConstraintError.InvalidType => "the value has the wrong type",
        ConstraintError.BelowMinimum => "the value is too low",
        ConstraintError.AboveMaximum => "the value is too high",
        ConstraintError.TooLong => "the text is too long",
        ConstraintError.NotAllowedValue => "this value is not allowed",
        ConstraintError.ImageTooSmall => "the image is too small",
        ConstraintError.ImageTooLarge => "the image is too large",
        ConstraintError.NotSha256 => "not a valid SHA256 hash",
        _ => error.ToString(),
    };
}
