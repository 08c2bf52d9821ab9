using System.Text.Json.Serialization;
using Elnebex.Lib.Objects.Functions.Constraints;

namespace Elnebex.Lib.Objects.Functions;

/// <summary>The widget that renders an input.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ElnebexUiWidget
{
    Text,
    SliderFloat,
    SliderInteger,
    SliderPercentage,
    Checkbox,
    Select,
    SelectInteger,
    Option,
    Image,
    Seed,
    AspectRatio,
    Lora,
    LoraSetup,
}

/// <summary>Where an input is shown. An input without flags is sent by the API only.</summary>
[Flags]
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ElnebexVisibility
{
    None = 0,
    Visible = 1,
    VisibleIfFree = 2,
    /// <summary>Shown under "More options".</summary>
    Advanced = 4,
    /// <summary>Locked in free mode.</summary>
    WebPaidOnly = 8,
    WebApp = Visible | 16,
}

/// <summary>One input of a function, as the form shows it.</summary>
public class ElnebexUiInput
{
    public string Id { get; set; } = "";
    public string? Name { get; set; }
    public string? Description { get; set; }
    public ElnebexType Type { get; set; }
    public ElnebexUiWidget WidgetKind { get; set; }
    public ElnebexVisibility Visibility { get; set; }
    public bool IsMonetizable { get; set; }
    public bool Required { get; set; }
    public Dictionary<string, string>? Conf { get; set; }
    public string? Default { get; set; }
    public string? DefaultFree { get; set; }
    public ElnebexParameterConstraint[]? Range { get; set; }
    public ElnebexParameterConstraint[]? FreeRange { get; set; }

    public bool IsWebPaidOnly() => Visibility.HasFlag(ElnebexVisibility.WebPaidOnly);
}

/// <summary>The form of a function: its main inputs and those under "More options".</summary>
public class ElnebexUiView
{
    public string? FunctionId { get; set; }
    public ElnebexFunction? Function { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public ElnebexUiInput[] InputsMain { get; set; } = Array.Empty<ElnebexUiInput>();
    public ElnebexUiInput[] InputsAdvanced { get; set; } = Array.Empty<ElnebexUiInput>();

    public IEnumerable<ElnebexUiInput> AllInputs() => InputsMain.Concat(InputsAdvanced);
}
