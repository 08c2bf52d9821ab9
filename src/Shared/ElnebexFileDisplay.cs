/*
 * Shows the contents of an HttpFile according to its content type. A value-map JSON file becomes a
 * paper listing each key beside an ElnebexValueDisplay, sorted by type weight. WebP, PNG and JPEG
 * files go to ImageOutput together with the filename taken from the x-filename header. The
 * HttpFile.Deleted marker shows a warning alert. A null File, or any other content type, renders
 * nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elnebex.Lib.Objects.Api;
using Elnebex.Lib.Objects.Functions;
using Microsoft.JSInterop;
using Elnebex.Lib.Meta;
using Elnebex.Web.Client.Types;
using MudBlazor;

namespace Elnebex.Web.Client.Shared
{
    public class ElnebexFileDisplay : ComponentBase
    {
        [Parameter]
        public HttpFile? File { get; set; }

        /// <summary>
        /// File must be set; Data is decoded as UTF-8 text.
        /// </summary>
        public string FileString => System.Text.Encoding.UTF8.GetString(File.Data);
        public T FileJson<T>()
        {
            // Data bytes are parsed directly as UTF-8 JSON into T, without first building a
            // string.
            return System.Text.Json.JsonSerializer.Deserialize<T>(File.Data);
        }

        private string? GetFileName()
        {
            // Returns the first value of the x-filename header. It yields null when File, Headers
            // or that header is absent.
            return File?.Headers?.GetValueOrDefault("x-filename")?.FirstOrDefault();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Deleted is a marker value, so it is excluded here and handled by the branch below.
            if (File != null && File != HttpFile.Deleted)
            {
                switch (File.ContentType)
                {
                    case "application/vnd+elnebex.vmap+json":
                        // The JSON is parsed again on every render of this component.
                        var inputs = FileJson<ElnebexValueMap>();
                        builder.OpenComponent<MudPaper>(0);
                        builder.AddAttribute(1, "Elevation", 8);
                        builder.AddAttribute(2, "Class", "mud-width-full pa-4");
                        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
                        {
                            // OrderBy is a stable sort, so entries with equal weight keep the
                            // map's own enumeration order.
                            var ordered = inputs.OrderBy(i => ElnebexTypes.GetWeight(i.Value.Type));
                            foreach (var (key, value) in ordered)
                            {
                                // Light-weight values sit tight together; every other weight gets
                                // the vertical margin class "my-4".
                                string margin = ElnebexTypes.GetWeight(value.Type) == TypeWeight.Light ? "" : "my-4";
                                paper.OpenComponent<MudText>(4);
                                paper.AddAttribute(5, "Typo", Typo.body1);
                                paper.AddAttribute(6, "Style", "overflow: hidden; font-family: monospace;");
                                paper.AddAttribute(7, "Class", margin);
                                paper.AddAttribute(8, "ChildContent", (RenderFragment)(text =>
                                {
                                    // Renders as the key in bold with a colon, then a space, then
                                    // the value component.
                                    text.OpenElement(9, "strong");
                                    text.AddContent(10, key);
                                    text.AddContent(11, ":");
                                    text.CloseElement();
                                    text.AddContent(12, " ");
                                    text.OpenComponent<ElnebexValueDisplay>(13);
                                    text.AddAttribute(14, "Value", value);
                                    text.CloseComponent();
                                }));
                                paper.CloseComponent();
                            }
                        }));
                        builder.CloseComponent();
                        break;
                    case "image/webp":
                    case "image/png":
                    case "image/jpeg":
                        builder.OpenComponent<ImageOutput>(15);
                        // The content type and raw bytes go to ElnebexBrowserImage.GetImageBase64,
                        // and its result becomes the Image parameter.
                        builder.AddAttribute(16, "Image", ElnebexBrowserImage.GetImageBase64(File.ContentType, File.Data));
                        // May be null when the x-filename header is missing.
                        builder.AddAttribute(17, "DownloadFilename", GetFileName());
                        builder.CloseComponent();
                        break;
                }
            }
            else if (File == HttpFile.Deleted)
            {
                // Reached only for the Deleted marker, because a null File fails both conditions.
                builder.OpenComponent<MudAlert>(18);
                builder.AddAttribute(19, "Severity", Severity.Warning);
                builder.AddAttribute(20, "Class", "mud-width-full");
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(22, "File deleted / expired");
                }));
                builder.CloseComponent();
            }
        }
    }
}
