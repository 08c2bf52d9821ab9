/*
 * One diffusion model of the catalogue, with display helpers for its author and categories and
 * checks of which pipelines can run it.
 */
namespace Elnebex.Lib.Objects.Functions;

/// <summary>A diffusion model of the catalogue.</summary>
public class ModelMetadata
{
    public string Id { get; set; } = "";
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Author { get; set; }
    public string[] Categories { get; set; } = Array.Empty<string>();
    /// <summary>sd1, sd2, sdxl, sdxl_lightning, flux_schnell</summary>
    public string? Family { get; set; }
    /// <summary>The functions that run it: text2image, inpainting, edit-image...</summary>
    public string[] Pipelines { get; set; } = Array.Empty<string>();
    public bool Free { get; set; }
    public string[]? Triggers { get; set; }

    /// <summary>
    /// A blank author shows as "unknown".
    /// </summary>
    public string GetAuthor() => string.IsNullOrWhiteSpace(Author) ? "unknown" : Author;

    public string GetFormattedCategories() => string.Join(", ", Categories);

    /// <summary>
    /// Example: "Base" with categories anime and photo gives "Base (anime, photo)"; with no
    /// categories it gives the bare Name.
    /// </summary>
    public string? GetNameWithCategories() => Categories.Length == 0 ? Name : $"{Name} ({GetFormattedCategories()})";

    /// <summary>
    /// Exact, case-sensitive match on the pipeline name.
    /// </summary>
    public bool IsInpaintingDiffusion() => Pipelines.Contains("inpainting");

    public bool IsEditImage() => Pipelines.Contains("edit-image");
}
