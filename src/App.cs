/*
 * Sets up the client app's root. Each navigation is routed to a page rendered in MainLayout, or to
 * a not-found message. On the client only, each navigation is logged, and the first visit to the
 * root or text2image path is redirected to the SDXL text2image page; any other navigation reports
 * a pageview through AdsJs. The class also holds static state that other components read: the
 * builtin catalog loaded once per process, a model count taken from it, a default client
 * configuration and indented JSON options. GetDefaultFunctionView builds a function's generated
 * form and then reworks it for the webapp.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Blazored.LocalStorage;
using Elnebex.Lib;
using Elnebex.Lib.Meta;
using Elnebex.Lib.Objects;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client.Js;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Elnebex.Web.Client;

public class App : ComponentBase
{
    /// <summary>
    /// Injected properties are set by dependency injection before the first render, which is why
    /// they start as null!.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ElnebexClientInfo Info { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private ElnebexClientController Controller { get; set; } = null!;
    public static readonly JsonSerializerOptions JsonIndented = new()
    {
        WriteIndented = true
    };

    public static readonly ElnebexWebClientConf Conf = ElnebexWebClientConf.Default;
    /// <summary>
    /// Loaded when the type is first used; it is not readonly, so it can be replaced, and
    /// GetFunction and GetDefaultFunctionView read whatever it holds at call time.
    /// </summary>
    public static ElnebexCatalog Builtin = ElnebexCatalog.InstantiateBuiltinCatalog();
    /// <summary>
    /// Static, so the start-page redirect in DoFixNavigate fires at most once per process, not once
    /// per App instance.
    /// </summary>
    private static bool _alreadyFixed = false;
    
    /// <summary>
    /// Static initializers run in textual order, so Builtin is already set here; the count is taken
    /// once and does not follow later changes to Builtin.
    /// </summary>
    public static readonly int ModelCount = Builtin.DiffusionModels.Count;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Hand-built Router tree; the sequence numbers are fixed per call site so Blazor's diffing
        // can match frames between renders, and they must stay unique and constant if lines are
        // added.
        builder.OpenComponent<Router>(0);
        builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
        builder.AddAttribute(2, "OnNavigateAsync", EventCallback.Factory.Create<NavigationContext>(this, OnNavigate));
        // A matched route renders its page through RouteView, using MainLayout when the page sets
        // no layout of its own.
        builder.AddAttribute(3, "Found", (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(4);
            found.AddAttribute(5, "RouteData", routeData);
            found.AddAttribute(6, "DefaultLayout", typeof(MainLayout));
            found.CloseComponent();
        }));
        builder.AddAttribute(7, "NotFound", (RenderFragment)(notFound =>
        {
            notFound.OpenComponent<PageTitle>(8);
            notFound.AddAttribute(9, "ChildContent", (RenderFragment)(title => title.AddContent(10, "Not found")));
            notFound.CloseComponent();
            notFound.AddMarkupContent(11, "\n        ");
            notFound.OpenComponent<LayoutView>(12);
            notFound.AddAttribute(13, "Layout", typeof(MainLayout));
            notFound.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(15, "<p role=\"alert\">Sorry, there's nothing at this address.</p>")));
            notFound.CloseComponent();
        }));
        builder.CloseComponent();
    }

    public static ElnebexFunction GetFunction(string functionId)
    {
        // Indexes the catalog directly, with no fallback for an unknown id.
        return Builtin.Functions[functionId];
    }

    public static ElnebexUiView GetDefaultFunctionView(string functionId)
    {
        ElnebexFunction fn = GetFunction(functionId);
        LoraSettings? loraSettings = fn.Metadata?.LoraSettings;
        ElnebexUiView view = UiUtils.GenerateDefaultView(fn);
        // For example, text2image_sdxl and text2image_flux count as large, while text2image and
        // controlnet do not; the _sdxl_lightning check is needed because that suffix does not end
        // in _sdxl.
        bool isLargeModel = functionId.EndsWith("_sdxl") || functionId.EndsWith("_sdxl_lightning") || functionId.EndsWith("_flux");
        
        // Another hack: also hide stuff for the special webapp text functions
        if (functionId == "text2image" || functionId == "text2image_sdxl" || functionId == "text2image_sdxl_lightning" || functionId == "text2image_flux" || functionId == "controlnet")
        {
            // Width and height leave the advanced inputs because the aspect ratio widget appended
            // to the main inputs below sets the resolution instead.
            view.InputsAdvanced =
                view.InputsAdvanced
                    .Where(i => i.Id is not ("width" or "height"))
                    .ToArray();

            view.InputsMain =
                view.InputsMain
                    .Append(new ElnebexUiInput()
                    {
                        Id = "aspect_ratio",
                        IsMonetizable = true,
                        Name = "Resolution",
                        WidgetKind = ElnebexUiWidget.AspectRatio,
                        Description = "Choose image resolution",
                        Conf = new Dictionary<string, string>
                        {
                            { "multiplier", isLargeModel ? "1" : ".5" },
                            { "min", isLargeModel ? "512" : "320" },
                            { "max", isLargeModel ? "2048" : "1024" },
                            { "bank", isLargeModel ? "sdxl" : "" },
                            { "showRaw", isLargeModel ? "false" : "true" }
                        },
                        Default = isLargeModel ? "1024" : "512",
                        DefaultFree = null,
                        FreeRange = null,
                        Range = null,
                        Visibility = ElnebexVisibility.WebApp
                    })
                    .ToArray();
        }

        // Hack for adding the 'advanced view' extension widgets to the webapp form
        if (loraSettings != null)
        {
            // Runs after the resolution step, so it works on the already filtered InputsAdvanced.
            // Every input whose id starts with lora is dropped, and one lora_setup widget is put
            // first; it is added after the filter, so the filter does not remove it.
            view.InputsAdvanced =
                view.InputsAdvanced
                    .Where(i => !i.Id.StartsWith("lora"))
                    .Prepend(new ElnebexUiInput()
                    {
                        Id = "lora_setup",
                        IsMonetizable = true,
                        Name = "LoRA",
                        WidgetKind = ElnebexUiWidget.LoraSetup,
                        Description = "Choose extension models",
                        Conf = new Dictionary<string, string>
                        {
                            { "count", loraSettings.MaxLoraCount.ToString() },
                            { "MaxLoraMB", loraSettings.MaxLoraMB.ToString() },
                            { "CivitBaseModel", String.Join(" or ", loraSettings.CivitBaseModels) }
                        },
                        Default =  null,
                        DefaultFree = null,
                        FreeRange = null, 
                        Range = null,
                        Visibility = ElnebexVisibility.WebApp
                    })
                    .ToArray();
        }

        return view;
    }

    private void OnNavigate(NavigationContext obj)
    {
        // Only on the client; during a non-client render nothing is logged, redirected or
        // reported.
        if (Info.IsClientSide)
        {
            Console.WriteLine("OnNavigate: \"" + obj.Path + "\"");
            
            // When a redirect was issued, no pageview is reported here; the redirected navigation
            // passes through OnNavigate again and is reported then.
            if (DoFixNavigate(obj))
            {
                return;
            }
            
            // Report navigations to Freestar (ads provider)
            AdsJs.FreestarOnPageview(Js);
        }
    }

    private bool DoFixNavigate(NavigationContext obj)
    {
        // Annoying special cases to make the app work properly with default start at the text2image page
        if ((obj?.Path == "" || obj?.Path == "text2image") && !_alreadyFixed)
        {
            _alreadyFixed = true;
            // With forceLoad false this stays an in-app navigation. Because the flag was set
            // first, later visits to the root or text2image are left alone.
            Nav.NavigateTo("/text2image/sdxl", forceLoad: false);
            return true;
        }

        return false;
    }
}
