/*
 * Renders a centered, optionally headed grid of model cards. When Title is set, a MudBlazor
 * container with an h4 heading comes first. A second container then lays out one ModelCard per
 * entry of Models, sorted by each metadata's Name, in a wrapping flex row. Only the Value half of
 * each pair reaches the card, and the keys play no part in rendering.
 */
using System.Collections.Generic;
using System.Linq;
using Elnebex.Lib.Objects.Functions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Shared
{
    public class ModelShowcaseList : ComponentBase
    {
        [Parameter]
        public IList<KeyValuePair<string, ModelMetadata>>? Models { get; set; }

        [Parameter]
        public string? Title { get; set; }

        /// <summary>
        /// The tree is built by hand. Each sequence number is tied to one source location, so the
        /// loop reuses 13 and 14 for every card, which lets the diff match them between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Title != null)
            {
                builder.OpenComponent<MudContainer>(0);
                builder.AddAttribute(1, "Fixed", true);
                builder.AddAttribute(2, "Style", "text-align:center");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(titleBuilder =>
                {
                    titleBuilder.OpenComponent<MudText>(4);
                    titleBuilder.AddAttribute(5, "Typo", Typo.h4);
                    titleBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(7, Title);
                    }));
                    titleBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudContainer>(8);
            builder.AddAttribute(9, "Fixed", true);
            builder.AddAttribute(10, "Style", "text-align:center");
            builder.AddAttribute(11, "Class", "d-flex flex-wrap justify-center flex-grow-1 gap-4");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // When Models is null, the list container still renders, just with no children.
                if (Models != null)
                {
                    // OrderBy is stable, so entries with the same Name keep their input order.
                    foreach (var model in Models.OrderBy(i => i.Value.Name))
                    {
                        listBuilder.OpenComponent<ModelCard>(13);
                        listBuilder.AddAttribute(14, "Model", model.Value);
                        listBuilder.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Only the first pipeline is looked at, and it is mapped to another tag. For example,
        /// "text2image_sdxl_lightning" becomes "text2image/sdxl" and "text2image_sdxl" yields null.
        /// An unlisted value such as "upscale" passes through unchanged. Null or empty input yields
        /// null.
        /// </summary>
        private string? TaskMapper(string[]? pipelines)
        {
            if (pipelines == null || pipelines.Length == 0)
            {
                return null;
            }

            var task = pipelines.First();

            return task switch
            {
                "text2image" => "txt2img",
                "text2image_sdxl" => null,
                "text2image_sdxl_lightning" => "text2image/sdxl",
                "inpainting" => "text-inpainting",
                _ => task
            };
        }
    }
}
