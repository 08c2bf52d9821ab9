/*
 * Shows a built-in diffusion model's card and, when running in the browser, redirects to the
 * generation page that fits that model. OnInitialized looks up Id and stores the match in Model.
 * GetModelUrl builds the target from the model's inpainting flag and Family. HandleModelRedirect
 * navigates and sets _isRedirecting so the card is shown with a spinner.
 */
using Elnebex.Lib.Objects.Functions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Elnebex.Web.Shared;
using Elnebex.Web.Client.Shared;
using MudBlazor;
using Elnebex.Utils;

namespace Elnebex.Web.Client.Pages
{
    public class TrampolineModel : ComponentBase
    {
        [Parameter] public string? Id { get; set; }

        [Inject] private ElnebexClientInfo Info { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        private ModelMetadata? Model { get; set; } = null!;
        /// <summary>
        /// Set before the first render when a redirect starts, so that render already includes the
        /// progress spinner.
        /// </summary>
        private bool _isRedirecting;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Row", false);
            builder.AddAttribute(2, "Spacing", 4);
            builder.AddAttribute(3, "Justify", Justify.Center);
            builder.AddAttribute(4, "AlignItems", AlignItems.Center);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<ModelCard>(6);
                stack.AddAttribute(7, "Model", this.Model);
                stack.AddAttribute(8, "IsLink", false);
                stack.CloseComponent();

                if (this._isRedirecting)
                {
                    stack.OpenComponent<MudProgressCircular>(9);
                    stack.AddAttribute(10, "Size", Size.Large);
                    stack.AddAttribute(11, "Indeterminate", true);
                    stack.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // An unknown Id leaves Model null, and the card is then rendered with no model.
            if (App.Builtin.DiffusionModels.TryGetValue(Id!, out var model))
            {
                this.Model = model;

                // The redirect runs only on the client. Server-side rendering shows just the card.
                if (this.Info.IsClientSide)
                    this.HandleModelRedirect(model);
            }
        }

        private void HandleModelRedirect(ModelMetadata model)
        {
            var url = this.GetModelUrl(model);
            if (string.IsNullOrWhiteSpace(url))
                return;
            
            this._isRedirecting = true;
            // With replace: true, this page's entry in the browser history is overwritten, so
            // going back skips it.
            this.Nav.NavigateTo(url, forceLoad: false, replace: true);
        }

        private string? GetModelUrl(ModelMetadata model)
        {
            // The inpainting check comes before the family match, so an inpainting model goes to
            // the inpainting page whatever its family.
            if (model.IsInpaintingDiffusion())
                return "/text-inpainting?model=" + model.Id;

            var url = model.Family switch
            {
                "sd1" => "/txt2img?",
                "sd2" => "/txt2img?",
                "sdxl" => "/text2image/sdxl?f=text2image_sdxl&",
                "sdxl_lightning" => "/text2image/sdxl?f=text2image_sdxl_lightning&",
                _ => null
            };

            // For an "sdxl" model with Id "m1", this gives
            // "/text2image/sdxl?f=text2image_sdxl&model=m1", and Text2ImageXL reads "f" from that
            // URL. An unmatched family gives null, and no redirect happens.
            return url == null ? null : $"{url}model={model.Id}";
        }
    }
}
