/*
 * Loads the catalogue of functions and diffusion models from the JSON resource embedded in this
 * assembly. Each function and model then gets its dictionary key as its Id, replacing any Id read
 * from the JSON.
 */
using System.Text.Json;
using Elnebex.Lib.Objects.Functions;

namespace Elnebex.Lib.Objects;

/// <summary>The functions and the models that the service offers.</summary>
public class ElnebexCatalog
{
    public Dictionary<string, ElnebexFunction> Functions { get; set; } = new();
    public Dictionary<string, ModelMetadata> DiffusionModels { get; set; } = new();

    /// <summary>Reads the catalogue shipped inside this library.</summary>
    public static ElnebexCatalog InstantiateBuiltinCatalog()
    {
        // The resource name is fixed, so the file must be embedded under exactly this name.
        using var stream = typeof(ElnebexCatalog).Assembly.GetManifestResourceStream("Elnebex.Lib.catalog.json")!;
        var catalog = JsonSerializer.Deserialize<ElnebexCatalog>(stream)!;
        foreach (var (id, function) in catalog.Functions)
        {
            function.Id = id;
        }
        foreach (var (id, model) in catalog.DiffusionModels)
        {
            model.Id = id;
        }
        return catalog;
    }
}
