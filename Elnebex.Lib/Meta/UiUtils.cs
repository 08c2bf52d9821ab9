using System.Text.Json;
using Elnebex.Lib.Objects.Functions;

namespace Elnebex.Lib.Meta;

public static class UiUtils
{
    /// <summary>
    /// The form of a function: its shown inputs, split into main and advanced.
    /// The inputs are fresh copies, so a page may change their defaults.
    /// </summary>
    public static ElnebexUiView GenerateDefaultView(ElnebexFunction function)
    {
        var inputs = JsonSerializer.Deserialize<ElnebexUiInput[]>(JsonSerializer.Serialize(function.Inputs))!
            .Where(i => i.Visibility != ElnebexVisibility.None)
            .ToArray();
        return new ElnebexUiView
        {
            FunctionId = function.Id,
            Function = function,
            Title = function.Title,
            Description = function.Description,
            InputsMain = inputs.Where(i => !i.Visibility.HasFlag(ElnebexVisibility.Advanced)).ToArray(),
            InputsAdvanced = inputs.Where(i => i.Visibility.HasFlag(ElnebexVisibility.Advanced)).ToArray(),
        };
    }
}
