using System.Collections.Generic;
using System.Linq;
using Elnebex.Lib.Objects.Functions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Shared
{
    /// <summary>
    /// Shows built-in models in fixed sections, in this order: Flux, SDXL Lightning, SDXL, SD 1/2,
    /// then SD inpainting.
    /// </summary>
    public class ModelsShowcase : ComponentBase
    {
        [Parameter]
        public string? ModelFamily { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The groups are rebuilt from the built-in list on every render.
            var models = App.Builtin.DiffusionModels
                .GroupBy(GroupByKey)
                .ToDictionary(i => i.Key, i => i.ToList());

            // The indexer throws KeyNotFoundException for a group with no built-in model, so all
            // five keys must be present.
            var sdxlModels = models["sdxl"];
            var sdxlLightningModels = models["sdxl_lightning"];
            var sdModels = models["sd"];
            var sdInpainting = models["sd-inpainting"];
            var fluxSchnellModels = models["flux_schnell"];

            builder.OpenComponent<ModelShowcaseList>(0);
            builder.AddAttribute(1, "Models", fluxSchnellModels);
            builder.AddAttribute(2, "Title", "Flux");
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");

            builder.OpenComponent<MudDivider>(4);
            builder.AddAttribute(5, "Class", "my-4");
            builder.AddAttribute(6, "DividerType", DividerType.Middle);
            builder.CloseComponent();

            builder.OpenComponent<ModelShowcaseList>(7);
            builder.AddAttribute(8, "Models", sdxlLightningModels);
            builder.AddAttribute(9, "Title", "Stable Diffusion XL Lightning");
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\n    ");

            builder.OpenComponent<MudDivider>(11);
            builder.AddAttribute(12, "Class", "my-4");
            builder.AddAttribute(13, "DividerType", DividerType.Middle);
            builder.CloseComponent();

            builder.OpenComponent<ModelShowcaseList>(14);
            builder.AddAttribute(15, "Models", sdxlModels);
            builder.AddAttribute(16, "Title", "Stable Diffusion XL");
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\n    ");

            builder.OpenComponent<MudDivider>(18);
            builder.AddAttribute(19, "Class", "my-4");
            builder.AddAttribute(20, "DividerType", DividerType.Middle);
            builder.CloseComponent();

            builder.OpenComponent<ModelShowcaseList>(21);
            builder.AddAttribute(22, "Models", sdModels);
            builder.AddAttribute(23, "Title", "Stable Diffusion 1/2");
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\n");

            builder.OpenComponent<MudDivider>(25);
            builder.AddAttribute(26, "Class", "my-4");
            builder.AddAttribute(27, "DividerType", DividerType.Middle);
            builder.CloseComponent();
            builder.AddMarkupContent(28, "\n");

            builder.OpenComponent<ModelShowcaseList>(29);
            builder.AddAttribute(30, "Models", sdInpainting);
            builder.AddAttribute(31, "Title", "Stable Diffusion Inpainting");
            builder.CloseComponent();
        }

        /// <summary>
        /// The key is the family plus "-inpainting" for inpainting models, with sd1 and sd2 merged.
        /// For example, an "sd2" inpainting model gives "sd-inpainting" and a plain "sd1" model
        /// gives "sd". A model with no family gets "" or "-inpainting" and appears in no section.
        /// </summary>
        private string GroupByKey(KeyValuePair<string, ModelMetadata> arg)
        {
            var key = arg.Value.Family ?? "";
            var isInpainting = arg.Value.IsInpaintingDiffusion() ? "-inpainting" : "";
            if (key is "sd2" or "sd1")
            {
                key = "sd";
            }
            return key + isInpainting;
        }
    }
}
