/*
 * Describes one function of the service: its inputs with their per-field rules, its LoRA limits
 * and its price. Validate checks a request against each input's free or paid rules. GetPrice reads
 * the count, size and LoRA fields of the same input map and uses LoraSettings to know how many
 * LoRA slots to look at.
 */
using Elnebex.Lib.Objects.Functions.Constraints;

namespace Elnebex.Lib.Objects.Functions;

public class LoraSettings
{
    public int MaxLoraCount { get; set; }
    public long MaxLoraMB { get; set; }
    public string[] CivitBaseModels { get; set; } = Array.Empty<string>();
}

public class FunctionMetadata
{
    public LoraSettings? LoraSettings { get; set; }
}

/// <summary>Price of a paid job, in USD.</summary>
public class FunctionPricing
{
    public decimal Base { get; set; }
    public decimal PerMegapixel { get; set; }
    public decimal PerLora { get; set; }

    /// <summary>Base and resolution price for each image of the count, plus each LoRA in use.</summary>
    public decimal? GetPrice(ElnebexValueMap input, FunctionMetadata? metadata)
    {
        // A count that is zero, negative or missing is priced as one image; a fractional count is
        // truncated by GetAsInteger.
        var count = Math.Max(1, input.GetAsInteger("count") ?? 1);
        var width = input.GetAsInteger("width");
        var height = input.GetAsInteger("height");
        var megapixels = width is { } w && height is { } h ? (decimal)(w * h) / 1_000_000m : 0m;
        var loras = 0;
        // Slots lora1 to loraN are read, with N being MaxLoraCount; without LoRA settings no slot
        // is read, and a blank slot value isn't counted.
        for (var i = 1; i <= (metadata?.LoraSettings?.MaxLoraCount ?? 0); i++)
        {
            if (!string.IsNullOrWhiteSpace(input.GetAsString($"lora{i}")))
            {
                loras++;
            }
        }
        // Example: count 2 at 1024×1024 (1.048576 MP), Base 0.002, PerMegapixel 0.001 and one LoRA
        // at 0.0005 gives 0.006597152, which rounds to 0.0066. Without a width or height only Base
        // is charged per image.
        return Math.Round(count * (Base + PerMegapixel * megapixels) + PerLora * loras, 4);
    }
}

public class ElnebexFunction
{
    public string Id { get; set; } = "";
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? License { get; set; }
    public string? PoweredBy { get; set; }
    public FunctionMetadata? Metadata { get; set; }
    public FunctionPricing Pricing { get; set; } = new();
    public ElnebexUiInput[] Inputs { get; set; } = Array.Empty<ElnebexUiInput>();

    /// <summary>
    /// Checks a request's inputs against the free or the paid ranges.
    /// Returns the errors of each refused field, named as <see cref="ConstraintError"/>.
    /// </summary>
    public Dictionary<string, string[]> Validate(ElnebexValueMap input, bool isFree)
    {
        var errors = new Dictionary<string, string[]>();
        foreach (var def in Inputs)
        {
            ConstraintError? error;
            // A missing key or a null value only matters when the input is required, and no rule
            // is run on it.
            if (!input.TryGetValue(def.Id, out var value) || value.Value == null)
            {
                error = def.Required ? ConstraintError.Required : null;
            }
            else
            {
                // Free requests use FreeRange when it is set, otherwise Range, and a null rule
                // array accepts anything. Only the first refusal of each field is kept, and keys
                // with no input definition are ignored.
                error = (isFree ? def.FreeRange ?? def.Range : def.Range).Check(value);
            }
            if (error != null)
            {
                errors[def.Id] = new[] { error.Value.ToString() };
            }
        }
        return errors;
    }
}
