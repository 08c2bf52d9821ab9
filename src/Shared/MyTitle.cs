/*
 * Fills the document head for a page: the browser title, a description meta tag, social-card and
 * Open Graph meta tags, and optionally a canonical link and a JSON-LD script. The composed title
 * (HeadTitle plus an optional StuffType) feeds the page title and both title meta tags. GetDescr
 * supplies all three description tags, and ImageUrl supplies both image tags. On initialization
 * the bare HeadTitle is also handed to the cascading MainLayout, so the component must render
 * inside one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elnebex.Web.Client.Shared
{
    public class MyTitle : ComponentBase
    {
        [Parameter]
        [EditorRequired]
        public string HeadTitle { get; set; }

        [Parameter]
        public string? StuffType { get; set; }

        [Parameter]
        public string ImageUrl { get; set; } = "https://static.elnebex.com/favicon.png";

        [Parameter]
        [EditorRequired]
        public string Descr { get; set; }

        [Parameter]
        public Dictionary<string, object>? JsonLd { get; set; }

        [Parameter]
        public string? CanonicalPath { get; set; }

        [CascadingParameter]
        public MainLayout? Layout { get; set; }

        /// <summary>
        /// This is static and shared by every instance: one Offer object with price "0" that pages
        /// can nest inside their JsonLd dictionary.
        /// </summary>
        public static readonly Dictionary<string, object> FreeOffers = new()
        {
            { "@type", "Offer" },
            { "price", "0" },
            { "priceCurrency", "USD" }
        };

        /// <summary>
        /// An empty or null StuffType leaves HeadTitle alone. Otherwise, HeadTitle "Gallery" with
        /// StuffType "Anime" gives "Gallery - Anime", and the page title then appends the site
        /// suffix after it.
        /// </summary>
        string titleWithStuff => string.IsNullOrEmpty(StuffType)
            ? HeadTitle
            : $"{HeadTitle} - {StuffType}";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title is computed once so that the page title and both title meta tags in the
            // closures below use the same string.
            var title = titleWithStuff;

            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, title);
                titleBuilder.AddContent(3, " - Elnebex");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\n");

            builder.OpenComponent<HeadContent>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(headBuilder =>
            {
                headBuilder.OpenElement(7, "meta");
                headBuilder.AddAttribute(8, "name", "description");
                headBuilder.AddAttribute(9, "content", GetDescr());
                headBuilder.CloseElement();
                // Tags whose content never changes are emitted as raw markup strings, and Blazor
                // does not diff inside them.
                headBuilder.AddMarkupContent(10, "\n\n    <meta name=\"twitter:card\" content=\"summary_large_image\">\n    <meta name=\"twitter:site\" content=\"@elnebex\">\n    ");

                headBuilder.OpenElement(11, "meta");
                headBuilder.AddAttribute(12, "name", "twitter:title");
                headBuilder.AddAttribute(13, "content", title);
                headBuilder.CloseElement();
                headBuilder.AddMarkupContent(14, "\n    ");

                headBuilder.OpenElement(15, "meta");
                headBuilder.AddAttribute(16, "name", "twitter:description");
                headBuilder.AddAttribute(17, "content", GetDescr());
                headBuilder.CloseElement();
                headBuilder.AddMarkupContent(18, "\n    ");

                headBuilder.OpenElement(19, "meta");
                headBuilder.AddAttribute(20, "name", "twitter:image");
                headBuilder.AddAttribute(21, "content", ImageUrl);
                headBuilder.CloseElement();
                headBuilder.AddMarkupContent(22, "\n    \n    <meta property=\"og:type\" content=\"website\">\n    ");

                headBuilder.OpenElement(23, "meta");
                headBuilder.AddAttribute(24, "property", "og:title");
                headBuilder.AddAttribute(25, "content", title);
                headBuilder.CloseElement();
                headBuilder.AddMarkupContent(26, "\n    ");

                headBuilder.OpenElement(27, "meta");
                headBuilder.AddAttribute(28, "property", "og:description");
                headBuilder.AddAttribute(29, "content", GetDescr());
                headBuilder.CloseElement();
                headBuilder.AddMarkupContent(30, "\n    ");

                headBuilder.OpenElement(31, "meta");
                headBuilder.AddAttribute(32, "property", "og:image");
                headBuilder.AddAttribute(33, "content", ImageUrl);
                headBuilder.CloseElement();
                headBuilder.AddMarkupContent(34, "\n    ");

                headBuilder.OpenElement(35, "meta");
                headBuilder.AddAttribute(36, "property", "og:logo");
                headBuilder.AddAttribute(37, "content", "https://static.elnebex.com/favicon.png");
                headBuilder.CloseElement();

                // The canonical link and og:url share one URL built by plain concatenation, so
                // CanonicalPath needs its leading slash. An empty or null path emits neither tag.
                if (!string.IsNullOrEmpty(CanonicalPath))
                {
                    var url = "https://elnebex.com" + CanonicalPath;
                    headBuilder.OpenElement(38, "link");
                    headBuilder.AddAttribute(39, "rel", "canonical");
                    headBuilder.AddAttribute(40, "href", url);
                    headBuilder.CloseElement();
                    headBuilder.AddMarkupContent(41, "\n        ");
                    headBuilder.OpenElement(42, "meta");
                    headBuilder.AddAttribute(43, "property", "og:url");
                    headBuilder.AddAttribute(44, "content", url);
                    headBuilder.CloseElement();
                }

                if (JsonLd != null)
                {
                    // RenderJsonLd returns a MarkupString, so the script element is inserted as
                    // raw HTML rather than as encoded text.
                    headBuilder.AddContent(45, RenderJsonLd(JsonLd));
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// A null, empty or whitespace-only Descr falls back to a fixed generic description. This
        /// method is called once per description tag, so three times per render.
        /// </summary>
        string GetDescr()
        {
            if (!string.IsNullOrWhiteSpace(Descr))
            {
                return Descr;
            }

            return $"Generate high-quality images from text in any style, realistic, anime, cartoon, illustrations, logos, and more. Powered by Flux and Stable Diffusion AI models.";
        }

        /// <summary>
        /// This runs once per component instance. A later change to HeadTitle updates the head tags
        /// but is not passed to the layout again. Layout must come from a cascading value, or the
        /// null-forgiving access throws.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Layout!.SetTitle(HeadTitle);
        }

        /// <summary>
        /// Serializes the dictionary with the app's shared indented options and wraps the result in
        /// a script element of type application/ld+json.
        /// </summary>
        private static MarkupString RenderJsonLd(Dictionary<string, object> jsonLd)
        {
            var jsonString = System.Text.Json.JsonSerializer.Serialize(jsonLd, App.JsonIndented);
            var html = $"<script type=\"application/ld+json\">{jsonString}</script>";
            return new MarkupString(html);
        }
    }
}
