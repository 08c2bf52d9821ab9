/*
 * Hosts one function's page. On initialization it loads the function and its default view by
 * FunctionId, then applies an optional "model" query-string override. The page renders SEO head
 * data through MyTitle (title, description, JSON-LD and canonical path), followed by FunctionView
 * inside PageContainer. _view and _function are set only in Refresh, which runs once from
 * OnInitialized. As a result, a later FunctionId change on the same instance does not reload them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elnebex.Lib.Meta;
using Elnebex.Lib.Objects.Functions;
using System.Collections.Specialized;
using System.Web;

namespace Elnebex.Web.Client.Shared
{
    public class FunctionPage : ComponentBase
    {
        [Parameter]
        public bool UseDefaultMetaDescription { get; set; }

        [Parameter]
        public string FunctionId { get; set; }

        [Parameter]
        public string? CanonicalPath { get; set; }

        [Inject]
        private ElnebexClientController Controller { get; set; }

        [Inject]
        private NavigationManager Nav { get; set; }

        ElnebexUiView _view;
        ElnebexFunction _function;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A view without a title yields an empty head title rather than null.
            string title = _view.Title ?? "";
            // When the flag is set, the fixed marketing text replaces the view's own description.
            string description = UseDefaultMetaDescription
                ? "Generate high-quality images from text in any style, realistic, anime, cartoon, illustrations, logos, and more. Powered by Flux and Stable Diffusion AI models."
                : _view.Description;
            // The schema.org WebApplication object passed to MyTitle as structured data. Its
            // offers come from MyTitle.FreeOffers.
            var jsonLd = new Dictionary<string, object>
            {
                { "@context", "https://schema.org" },
                { "@type", "WebApplication" },
                { "name", title },
                { "description", description },
                { "applicationCategory", "MultimediaApplication" },
                { "applicationSubCategory", "AI App" },
                { "image", "https://static.imagegen.example/favicon.png" },
                { "offers", MyTitle.FreeOffers },
                { "operatingSystem", "All" }
            };
            // "/" + FunctionId binds before ??, so it is the fallback. For example, FunctionId
            // "upscale" with no CanonicalPath gives "/upscale".
            string canonical = CanonicalPath ?? "/" + FunctionId;

            builder.OpenComponent<MyTitle>(0);
            builder.AddAttribute(1, "HeadTitle", title);
            builder.AddAttribute(2, "StuffType", SeoText.GetStuffType(FunctionId));
            builder.AddAttribute(3, "Descr", description);
            builder.AddAttribute(4, "JsonLd", jsonLd);
            builder.AddAttribute(5, "CanonicalPath", canonical);
            builder.CloseComponent();
            // Plain newlines placed between the head component and the page body.
            builder.AddMarkupContent(6, "\n\n");
            builder.OpenComponent<PageContainer>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<FunctionView>(9);
                container.AddAttribute(10, "View", _view);
                container.AddAttribute(11, "Function", _function);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            Console.WriteLine("Generate view: OnInitialized");
            Refresh();
        }
        private void Refresh()
        {
            // Both lookups use FunctionId, and both must succeed before the first render, because
            // BuildRenderTree reads _view.Title without a null check.
            _function = App.GetFunction(FunctionId);
            _view = App.GetDefaultFunctionView(FunctionId);

            // Query keeps its leading "?", which ParseQueryString strips.
            var query = Nav.ToAbsoluteUri(Nav.Uri).Query;
            NameValueCollection queryStringParams = HttpUtility.ParseQueryString(query);

            SelectCustomModel(queryStringParams);

            // Requests a re-render so any changed model defaults are shown.
            StateHasChanged();
        }

        private void SelectCustomModel(NameValueCollection queryStringParams)
        {
            ModelMetadata? someModel = null;
            var queryModel = queryStringParams.Get("model");
            // The model lookup runs only for a non-blank value, so someModel stays null whenever
            // the flag is false. For example, "?model=unknown" gives false and leaves the view
            // untouched.
            bool hasModelQueryString = !String.IsNullOrWhiteSpace(queryModel) && App.Builtin.DiffusionModels.TryGetValue(queryModel, out someModel);
            Console.WriteLine($"Selected ModelId: {queryModel} | Exists: {hasModelQueryString}");
            if (hasModelQueryString)
            {
                // Only the first input with Id "model" is changed.
                var matchingModelInput = _view.AllInputs().FirstOrDefault(x => x.Id == "model");
                if (matchingModelInput != null)
                {
                    // Both the normal default and the free-mode default are set to the requested
                    // model.
                    matchingModelInput.Default = queryModel;
                    matchingModelInput.DefaultFree = queryModel;
                    // A model that is not free switches the controller into power mode; a free
                    // model leaves the current mode as it is.
                    if (!someModel.Free)
                    {
                        Controller.UpdatePowerMode(true);
                    }
                }
            }
        }

    }
}
