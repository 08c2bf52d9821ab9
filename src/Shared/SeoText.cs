namespace Elnebex.Web.Client.Shared;

public static class SeoText
{
    /// <summary>What a function page offers, appended to its title.</summary>
    public static string GetStuffType(string? functionId) => functionId switch
    {
        "remove-background" => "Free AI Background Remover",
        "upscale" => "Free AI Image Upscaler",
        "text-inpainting" => "Free AI Image Editor",
        "controlnet" => "Free AI Image Transformer",
        _ => "Free AI Image Generator",
    };
}
