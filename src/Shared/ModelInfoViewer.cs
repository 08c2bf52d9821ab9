/*
 * Fetches model details for a SHA-256 hash parameter from the API and renders either a small
 * loading bar or a row with a preview image and the model and version names. OnParametersSetAsync
 * validates the trimmed hash, clears the old result, sets _isLoading, and awaits GetModelInfo. The
 * render tree reads _isLoading and _modelInfo. _requestedHash lets a request that finishes late
 * drop its result when the parameter has since changed. GetFirstImage picks the preview from the
 * version's image list.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Elnebex.Web.Client.Shared;

public partial class ModelInfoViewer : ComponentBase
{
    [Inject]
    private HttpClient Http { get; set; }
    
    private record AnalysisInfo(bool? compatible, string architecture);

    /// <summary>
    /// The lowercase record parameter names are the JSON property names that GetFromJsonAsync
    /// matches when it deserializes the response.
    /// </summary>
    private record CivitAiInfo(CivitModelVersionInfo data);

    private record CivitModelVersionInfo(
        string name,
        string baseModel,
        CivitModelInfo model,
        CivitImageInfo[] images
    );

    private record CivitImageInfo(string url, string type);

    private record CivitModelInfo(string name, string type);

    private record ModelStaticInfo(CivitAiInfo civitai);

    private record ModelInfo(AnalysisInfo analysis, ModelStaticInfo info);

    private ModelInfo _modelInfo;

    private bool _isLoading = false;

    /// <summary>
    /// Holds the hash of the latest request, so each pending fetch can tell whether it is still
    /// current after its await.
    /// </summary>
    private string _requestedHash;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Loading wins over any result, and nothing is rendered when neither flag applies, as
        // after an invalid hash or a failed fetch.
        if (_isLoading)
        {
            __builder.OpenComponent<MudBlazor.MudProgressLinear>(0);
            __builder.AddAttribute(1, "Indeterminate", true);
            __builder.AddAttribute(2, "Size", MudBlazor.Size.Small);
            __builder.AddAttribute(3, "Color", MudBlazor.Color.Success);
            __builder.CloseComponent();
        }
        else if (_modelInfo != null)
        {
            __builder.OpenComponent<MudBlazor.MudStack>(4);
                __builder.AddAttribute(5, "Row", true);
                __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    // A null anywhere in this chain yields no image, and the names below still
                    // render.
                    CivitImageInfo firstImage = GetFirstImage(_modelInfo?.info?.civitai?.data?.images);
                    if (firstImage != null) {
                        __builder2.OpenComponent<MudBlazor.MudImage>(7);
                        __builder2.AddAttribute(8, "Width", 110);
                        __builder2.AddAttribute(9, "Height", 110);
                        __builder2.AddAttribute(10, "ObjectFit", MudBlazor.ObjectFit.Cover);
                        __builder2.AddAttribute(11, "Elevation", 4);
                        __builder2.AddAttribute(12, "Src", firstImage.url);
                        __builder2.CloseComponent();
                    }
                    __builder2.OpenElement(13, "div");
                        __builder2.OpenElement(14, "div");
                            __builder2.OpenComponent<MudBlazor.MudText>(15);
                            __builder2.AddAttribute(16, "Typo", MudBlazor.Typo.h6);
                            __builder2.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                                // Null names add no text, so model "X" with version "v1" shows "X
                                // v1" and a missing model name leaves only " v1".
                                __builder3.AddContent(18, _modelInfo?.info?.civitai?.data?.model?.name);
                                __builder3.AddContent(19, " ");
                                __builder3.AddContent(20, _modelInfo?.info?.civitai?.data?.name);
                            }));
                            __builder2.CloseComponent();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(21, "\n            ");
                        __builder2.OpenElement(22, "div");
                        __builder2.AddAttribute(23, "class", "d-flex flex-row gap-2");
                        __builder2.CloseElement();
                    __builder2.CloseElement();
                }));
            __builder.CloseComponent();
        }
    }
    
    [Parameter]
    public string IdSha256 { get; set; }
    
    protected override async Task OnParametersSetAsync()
    {
        var hash = IdSha256?.Trim();
        _requestedHash = hash;

        // Whitespace around the hash is tolerated because of the trim, while a null or malformed
        // hash clears the state without any request.
        if (hash == null || !IsValidSha256Hex(hash))
        {
            _modelInfo = null;
            _isLoading = false;
            StateHasChanged();
            return;
        }

        // The old result is cleared first so a previous model is never shown while a different
        // hash loads.
        _modelInfo = null;
        _isLoading = true;
        StateHasChanged();
        try
        {
            var modelInfo = await GetModelInfo(hash);
            // If the parameter went from A to B during this await, A's result is discarded here,
            // leaving B's request in control of the state.
            if (hash != _requestedHash)
            {
                return;
            }
            _modelInfo = modelInfo;
            _isLoading = false;
            StateHasChanged();
        }
        catch (Exception e)
        {
            if (hash != _requestedHash)
            {
                return;
            }
            // Only the current request clears the loading flag, and _modelInfo stays null, so
            // nothing renders after a failure.
            _isLoading = false;
            StateHasChanged();
            Console.WriteLine(e);
        }
    }

    private async Task<ModelInfo> GetModelInfo(string idSha256)
    {
        // The URL is the configured API base plus the hash. A non-success status throws, and the
        // caller handles that.
        var json = await Http.GetFromJsonAsync<ModelInfo>($"{App.Conf.ApiUrl}/models/{idSha256}");
        
        Console.WriteLine(json);
        return json;
    }

    private static bool IsValidSha256Hex(string hexHash)
    {
        if (hexHash == null)
        {
            return false;
        }

        // 64 characters means 32 bytes at two hex digits each.
        if (hexHash.Length != 64)
        {
            return false; // SHA-256 hash is always 64 characters long
        }

        foreach (var c in hexHash)
        {
            if (!IsHex(c))
            {
                return false; // Invalid hex character
            }
        }

        return true;
    }

    private static bool IsHex(char c)
    {
        // Only ASCII digits and letters a–f in either case pass, so a "0x" prefix fails the check.
        return (c >= '0' && c <= '9') ||
               (c >= 'a' && c <= 'f') ||
               (c >= 'A' && c <= 'F');
    }

    private CivitImageInfo GetFirstImage(CivitImageInfo[] dataImages)
    {
        if (dataImages == null)
        {
            return null;
        }

        // Only entries whose type is exactly "image" qualify, and the result is null when none
        // does.
        return dataImages.FirstOrDefault(i => i.type == "image");
    }
}
