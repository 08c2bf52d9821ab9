/*
 * Shows a single built-in diffusion model as a card, with a button linking to the page where the
 * model can be used. OnParametersSet looks up the route Id in App.Builtin.DiffusionModels and
 * stores the match in Model, or navigates to /404. BuildRenderTree renders nothing until Model is
 * set. It then emits MyTitle metadata with a schema.org JSON-LD object, followed by a card with
 * the image, name, author line, description and a button. The button works out its target URL
 * through GetModelUrl, from the model's kind and Family.
 */
using System.Collections.Generic;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Elnebex.Web.Client.Pages
{
    /// <summary>
    /// Id comes from the URL segment and is read again in OnParametersSet each time the route
    /// changes while this component stays alive.
    /// </summary>
    [Route("/model/{Id}")]
    public class ModelPage : ComponentBase
    {
        [Inject]
        private ElnebexClientInfo Info { get; set; }

        [Inject]
        private NavigationManager Nav { get; set; }

        [Parameter]
        public string Id { get; set; }

        private ModelMetadata Model { get; set; }

        /// <summary>
        /// Renders an empty tree while Model is null, for example on an unknown Id before the /404
        /// navigation takes effect.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Model != null)
            {
                // The image location is derived only from the Id. For Id "abc" it ends in
                // /d/o/abc.jpg. The same URL feeds the metadata, the JSON-LD and the card image.
                string imageUrl = "https://static.media-host.example/samples/models2/d/o/" + Model?.Id + ".jpg";

                // Empty strings replace a null name, author or description, so every JSON-LD
                // property has a string value.
                var schemaObj = new Dictionary<string, object>
                {
                    { "@context", "https://schema.org" },
                    { "@type", "SoftwareApplication" },
                    { "name", Model?.Name ?? "" },
                    { "applicationCategory", "MultimediaApplication" },
                    { "applicationSubCategory", "AI Model" },
                    { "author", new Dictionary<string, object> { { "@type", "Person" }, { "name", Model?.GetAuthor() ?? "" } } },
                    { "description", Model?.Description ?? "" },
                    { "image", imageUrl },
                    { "operatingSystem", "All" }
                };

                // offers is added only for free models; for the others the key is absent rather
                // than set to null.
                if (Model?.Free ?? false)
                {
                    schemaObj["offers"] = MyTitle.FreeOffers;
                }

                // The canonical URL is /model/ followed by the same Id that was used for the
                // lookup.
                string canonicalPath = "/model/" + Model?.Id;

                builder.OpenComponent<MyTitle>(0);
                builder.AddAttribute(1, "HeadTitle", Model?.Name);
                builder.AddAttribute(2, "StuffType", "Online AI Model");
                builder.AddAttribute(3, "Descr", Model?.Description);
                builder.AddAttribute(4, "ImageUrl", imageUrl);
                builder.AddAttribute(5, "JsonLd", schemaObj);
                builder.AddAttribute(6, "CanonicalPath", canonicalPath);
                builder.CloseComponent();

                builder.OpenComponent<MudStack>(7);
                builder.AddAttribute(8, "Row", false);
                builder.AddAttribute(9, "Spacing", 4);
                builder.AddAttribute(10, "Justify", Justify.Center);
                builder.AddAttribute(11, "AlignItems", AlignItems.Center);
                builder.AddAttribute(12, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudCard>(13);
                    stack.AddAttribute(14, "Style", "width: 512px; max-width: 90%;");
                    stack.AddAttribute(15, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<MudCardMedia>(16);
                        card.AddAttribute(17, "Image", imageUrl);
                        card.AddAttribute(18, "Height", 512);
                        card.CloseComponent();

                        card.OpenComponent<MudCardContent>(19);
                        card.AddAttribute(20, "ChildContent", (RenderFragment)(content =>
                        {
                            content.OpenComponent<MudText>(21);
                            content.AddAttribute(22, "Typo", Typo.h6);
                            content.AddAttribute(23, "Color", Color.Info);
                            // Model is read directly here because this block only runs when Model
                            // was non-null at render time.
                            content.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(25, Model.Name)));
                            content.CloseComponent();

                            content.OpenComponent<MudText>(26);
                            content.AddAttribute(27, "Typo", Typo.button);
                            content.AddAttribute(28, "Color", Color.Surface);
                            content.AddAttribute(29, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(30, "by ");
                                text.AddContent(31, Model.GetAuthor());
                                text.AddContent(32, " - ");
                                text.AddContent(33, Model.GetFormattedCategories());
                                text.AddContent(34, " - ");
                                text.AddContent(35, Model.Family);
                            }));
                            content.CloseComponent();

                            content.OpenComponent<MudText>(36);
                            content.AddAttribute(37, "Class", "pt-2");
                            content.AddAttribute(38, "Typo", Typo.subtitle1);
                            content.AddAttribute(39, "Color", Color.Default);
                            content.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, Model.Description)));
                            content.CloseComponent();
                        }));
                        card.CloseComponent();

                        card.OpenComponent<MudCardActions>(42);
                        card.AddAttribute(43, "ChildContent", (RenderFragment)(actions =>
                        {
                            actions.OpenComponent<MudButton>(44);
                            actions.AddAttribute(45, "Color", Color.Success);
                            actions.AddAttribute(46, "Variant", Variant.Outlined);
                            // Creating the callback with this as receiver lets the component
                            // handle the click and re-render afterwards.
                            actions.AddAttribute(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToModelUsagePage(Model)));
                            actions.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Use Model On Elnebex")));
                            actions.CloseComponent();
                        }));
                        card.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        protected override void OnParametersSet()
        {
            // The lookup is by exact key as stored in the dictionary. A miss navigates away and
            // leaves Model as it was.
            if (App.Builtin.DiffusionModels.TryGetValue(Id, out var model))
            {
                Model = model;
            }
            else
            {
                Nav.NavigateTo("/404");
            }
        }

        private void GoToModelUsagePage(ModelMetadata model)
        {
            var url = GetModelUrl();
            // Both the empty string for a missing model and null for an unknown family end here
            // without any navigation.
            if (!string.IsNullOrWhiteSpace(url))
            {
                Nav.NavigateTo(url);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: inpainting first, then image editing, then Family. A model
        /// that matches both of the first two checks therefore goes to /text-inpainting. For Family
        /// sdxl_lightning and Id abc, the result is
        /// /text2image/sdxl?f=text2image_sdxl_lightning&amp;model=abc.
        /// </summary>
        private string GetModelUrl()
        {
            var model = Model;
            if (model == null)
            {
                return "";
            }

            if (model.IsInpaintingDiffusion())
            {
                return "/text-inpainting?model=" + model.Id;
            }
            if (model.IsEditImage())
            {
                return "/edit-image?model=" + model.Id;
            }

            // Each prefix ends in ? or & so the model query parameter can be appended directly.
            // sd1 and sd2 share one page.
            var rootUrl = model.Family switch
            {
                "sd1" => "/txt2img?",
                "sd2" => "/txt2img?",
                "sdxl" => "/text2image/sdxl?f=text2image_sdxl&",
                "sdxl_lightning" => "/text2image/sdxl?f=text2image_sdxl_lightning&",
                "flux_schnell" => "/text2image/sdxl?f=text2image_flux&",
                _ => null
            };
            // An unknown family gives null, which tells the caller there is no usage page to open.
            if (rootUrl == null)
            {
                return null;
            }

            return $"{rootUrl}model={model.Id}";
        }
    }
}
