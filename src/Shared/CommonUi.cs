/*
 * Blazor components that show values, images, thumbnails and money, each building its render tree
 * directly through RenderTreeBuilder. The sequence numbers passed to each builder call are fixed
 * per call site so Blazor's diffing can match frames between renders. Most of the components
 * render only from their parameters. ImageSizePreview keeps a cached style that a timer refreshes
 * after parameters change. JobThumbnail fetches its image asynchronously, with the fetches of all
 * instances throttled by one shared semaphore.
 */
using Elnebex.Lib.Meta;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Lib.Objects.Functions.Constraints;
using Elnebex.Utils;
using Elnebex.Web.Client.Types;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.VisualBasic;
using MudBlazor;
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Elnebex.Web.Client.Shared;


/// <summary>
/// Renders one ElnebexValue by its type: images as an ImageOutput, string and int lists inside a
/// flat MudPaper, and any other type as its ToString text, which is empty when the value is null.
/// </summary>
public class ElnebexValueDisplay : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var actualValue = Value.Value;

        // Image values hold their base64 text in a JsonElement, which is wrapped as a PNG data URL
        // before it is passed to ImageOutput.
        if (Value.Type == ElnebexType.Image)
        {
            var b64 = ((JsonElement)actualValue).GetString();
            b64 = ElnebexBrowserImage.WrapBase64("image/png", b64);
            __builder.OpenComponent<ImageOutput>(0);
            __builder.AddAttribute(1, "Image", b64);
            __builder.AddAttribute(2, "Class", "");
            __builder.CloseComponent();
            return;
        }

        if (Value.Type == ElnebexType.StringList || Value.Type == ElnebexType.IntList)
        {
            // Both list types share this branch; the raw list object is handed to AddContent
            // inside a MudPaper with zero elevation.
            __builder.OpenComponent<MudPaper>(3);
            __builder.AddAttribute(4, "Elevation", 0);
            __builder.AddAttribute(5, "Class", "");
            __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(7, actualValue);
            }));

            __builder.CloseComponent();
            return;
        }

        __builder.AddContent(8, actualValue?.ToString());
    }

    [Parameter]
    public ElnebexValue Value { get; set; }

    private TypeWeight GetWeight()
    {
        return ElnebexTypes.GetWeight(Value.Type);
    }
}

/// <summary>
/// Stacks an outlined, non-fluid image above a centred caption holding ChildContent, and centres
/// both vertically in the full available height.
/// </summary>
public class Explainer : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudStack>(0);
        __builder.AddAttribute(1, "Spacing", 0);
        __builder.AddAttribute(2, "Class", "");
        __builder.AddAttribute(3, "Justify", Justify.Center);
        __builder.AddAttribute(4, "Style", "text-align:center; height: 100%;");
        __builder.AddAttribute(5, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<MudImage>(6);
            __builder2.AddAttribute(7, "Class", "mud-paper-outlined explainer-image");
            __builder2.AddAttribute(8, "Src", Src);
            __builder2.AddAttribute(9, "Fluid", false);
            __builder2.AddAttribute(10, "Elevation", 8);
            __builder2.AddAttribute(11, "Width", Width);
            __builder2.AddAttribute(12, "Height", Height);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(13, "\n    ");
            __builder2.OpenComponent<MudText>(14);
            __builder2.AddAttribute(15, "Class", "explainer-caption");
            __builder2.AddAttribute(16, "Typo", Typo.caption);
            __builder2.AddAttribute(17, "Align", Align.Center);
            __builder2.AddAttribute(18, "Style", "");
            __builder2.AddAttribute(19, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.AddContent(20, ChildContent);
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    [Parameter]
    public string Src { get; set; }
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public int? Width { get; set; }

    [Parameter]
    public int? Height { get; set; }
}

/// <summary>
/// Shows a small box whose shape matches the Width:Height aspect ratio, always 2rem high.
/// </summary>
public class ImageSizePreview : ElnebexComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "style", " width: 100%; height:2rem; vertical-align: middle; display: grid;");
        __builder.AddAttribute(2, "b-3mg3xgd7l4");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "preview-inner");
        __builder.AddAttribute(5, "style", _cachedStyle);
        __builder.AddAttribute(6, "b-3mg3xgd7l4");
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Parameter]
    public int Width { get; set; }

    [Parameter]
    public int Height { get; set; }

    /// <summary>
    /// Style string used by the inner div, so the style is recomputed only after parameters change.
    /// </summary>
    private string _cachedStyle;

    /// <summary>
    /// Set by OnParametersSet and cleared once the style has been rebuilt, so the timer does work
    /// only when something changed.
    /// </summary>
    bool _dirty = false;

    protected override void OnElnebexInitialized()
    {
        RefreshCachedStyle();
        // Polls every 0.1 seconds and rebuilds the style only when parameters were set since the
        // last rebuild, which batches rapid parameter changes into at most one re-render per tick.
        RunTimer(TimeSpan.FromSeconds(0.1), async () =>
        {
            if(!_dirty)
            {
                return;
            }

            RefreshCachedStyle();
        });
    }

    private void RefreshCachedStyle()
    {
        _cachedStyle = GetPreviewStyle(Width, Height);
        _dirty = false;
        StateHasChanged();
    }

    /// <summary>
    /// Only marks the style as stale; the timer callback does the recompute and calls
    /// StateHasChanged.
    /// </summary>
    protected override void OnParametersSet()
    {
        _dirty = true;
    }

    private static string GetPreviewStyle(int width, int height)
    {
        // A zero on either side resets both sides to 1, which avoids a division by zero and yields
        // a 2rem square.
        if (width == 0 || height == 0)
        {
            width = 1;
            height = 1;
        }

        // The ratio is scaled so the height is 2rem: width 1024 and height 512 give a ratio of 2,
        // so the result is "width: 4rem; height: 2rem;". Invariant formatting keeps the decimal
        // point a dot in any culture.
        double w = (double)width / height;
        double h = 1;

        w *= 2;
        h *= 2;

        return FormattableString.Invariant($"width: {w}rem; height: {h}rem;");
    }
}

/// <summary>
/// Shows a 128px skeleton until the thumbnail for Id has been downloaded, then shows it as a
/// data-URL image.
/// </summary>
public class JobThumbnail : ComponentBase, IDisposable
{

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (_imgUrl == null)
        {
            __builder.OpenComponent<MudSkeleton>(0);
            __builder.AddAttribute(1, "Style", "display: inline-block;");
            __builder.AddAttribute(2, "Width", "128px");
            __builder.AddAttribute(3, "Height", "128px");
            __builder.AddAttribute(4, "SkeletonType", SkeletonType.Rectangle);
            __builder.CloseComponent();
            return;
        }

        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "thumb-container");
        __builder.AddAttribute(7, "b-daurnpjbgr");
        __builder.OpenElement(8, "img");
        __builder.AddAttribute(9, "src", _imgUrl);
        __builder.AddAttribute(10, "alt");
        __builder.AddAttribute(11, "class", "mud-elevation-8");
        __builder.AddAttribute(12, "b-daurnpjbgr");
        __builder.CloseElement();
        __builder.CloseElement();
    }

    private string _imgUrl;

    [Parameter]
    public string Id { get; set; }

    [Inject]
    ElnebexClientController Controller { get; set; } = null!;

    private CancellationTokenSource _disposeToken = new CancellationTokenSource();

    /// <summary>
    /// Static, so every JobThumbnail instance shares it, and at most six thumbnail downloads run at
    /// once.
    /// </summary>
    private static SemaphoreSlim _semaphore = new(6);

    protected override void OnInitialized()
    {
        // Starts the download without awaiting it, so the first render shows the skeleton.
        InvokeAsync(ProcessLoop); 
    }

    private async Task ProcessLoop()
    {
        // The slot is released in finally, so a failed or cancelled request still frees it for
        // other thumbnails. Errors are only written to the console, and the skeleton stays in
        // place.
        await _semaphore.WaitAsync();
        try
        {
            await ProcessOne();
        } 
        catch(Exception ex)
        {
            Console.WriteLine($"ERROR: {ex}");
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private async Task ProcessOne()
    {
        // The thumbnail endpoint is called with an authenticated GET, and the request is cancelled
        // through _disposeToken when the component is disposed.
        var url = new Uri(App.Conf.ApiUrl + "/web/file/thumbnail/?id=" + Id);
        var request = Controller.AccountApiClient.ToAuthenticatedHttpRequest(HttpMethod.Get, url, null);
        using var resp = await Controller.Http.SendAsync(request, _disposeToken.Token);
        resp.EnsureSuccessStatusCode();
        var bytes = await resp.Content.ReadAsByteArrayAsync();
        // The response bytes become a WebP data URL, and StateHasChanged replaces the skeleton
        // with the image.
        _imgUrl = ElnebexBrowserImage.GetImageBase64("image/webp", bytes);
        StateHasChanged();
    }

    public void Dispose()
    {
        _disposeToken.Cancel();
    }
}

/// <summary>
/// Shows a dollar amount with four decimals, and the fractional part sits in its own styled span.
/// </summary>
public class Money : ComponentBase
{
    [Parameter]
    public decimal? Amount { get; set; }

    [Parameter]
    public bool DisplayFractional { get; set; } = true;

    private (string,string) GetFormattedParts()
    {
        // Invariant N4 always has a dot and four decimals, so the split yields two parts: 1234.5
        // gives "1,234.5000", which splits into "1,234" and "5000".
        var formatted = Amount.Value.ToString("N4", CultureInfo.InvariantCulture);

        var parts = formatted.Split('.');

        return (parts[0], parts[1]);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Placeholders are shown when Amount is null, which renders as "$---.----".
        var integerPart = "---";
        var fractionalPart = "----";

        if(Amount != null)
        {
            (integerPart, fractionalPart) = GetFormattedParts();
        }

        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "money-amount");
        __builder.AddAttribute(2, "b-5eghhlbej3");
        __builder.AddContent(3, "$");
        __builder.AddContent(4, integerPart);
        if (DisplayFractional)
        {
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "fractional");
            __builder.AddAttribute(7, "b-5eghhlbej3");
            __builder.AddContent(8, ".");
            __builder.AddContent(9, fractionalPart);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
