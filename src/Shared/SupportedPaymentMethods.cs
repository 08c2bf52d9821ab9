/*
 * Renders a vertical, zero-spacing stack. Its first row always shows an icon beside a line of
 * accepted payment methods. When SecuredByStripe is set, a second row adds a "Secured by" label
 * and a logo image. The optional Justify value is forwarded to the stack unchanged, null included.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Elnebex.Web.Client.Shared
{
    public class SupportedPaymentMethods : ComponentBase
    {
        /// <summary>
        /// Defaults to false, so the logo row appears only when a parent sets this parameter to
        /// true.
        /// </summary>
        [Parameter]
        public bool SecuredByStripe { get; set; }

        [Parameter]
        public Justify? Justify { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::MudBlazor.MudStack>(0);
            __builder.AddAttribute(1, "Row", false);
            __builder.AddAttribute(2, "Spacing", 0);
            __builder.AddAttribute(3, "Justify", Justify);
            __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(5, "div");
                __builder2.OpenComponent<global::MudBlazor.MudIcon>(6);
                __builder2.AddAttribute(7, "Size", global::MudBlazor.Size.Small);
                // The icon is given as raw SVG element markup instead of a named icon constant.
                // Replacing it means supplying markup of the same form.
                __builder2.AddAttribute(8, "Icon", "<g fill=\"none\"><path d=\"M0 0h24v24H0V0z\"/><path d=\"M0 0h24v24H0V0z\" opacity=\".87\"/></g><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zM9 6c0-1.66 1.34-3 3-3s3 1.34 3 3v2H9V6zm9 14H6V10h12v10zm-6-3c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2z\"/>");
                // Vertical-align middle on both the icon and the span keeps them centred on one
                // text line, and the logo row repeats the same style so both rows line up.
                __builder2.AddAttribute(9, "Style", "vertical-align: middle;");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(10, "\n        ");
                __builder2.AddMarkupContent(11, "<span style=\"vertical-align: middle;\">Accepted: Cards, PayPal, Apple Pay, Google Pay, Link</span>");
                __builder2.CloseElement();

                if (SecuredByStripe)
                {
                    __builder2.OpenElement(12, "div");
                    __builder2.AddMarkupContent(13, "<span style=\"vertical-align: middle;\">Secured by</span>\n            ");
                    __builder2.OpenComponent<global::MudBlazor.MudImage>(14);
                    // The path is site-relative, so the image file must be served at this location
                    // under the web root. Height 20 keeps the logo close to the label's text
                    // height.
                    __builder2.AddAttribute(15, "Src", "/img/stripe_white.png");
                    __builder2.AddAttribute(16, "Height", 20);
                    __builder2.AddAttribute(17, "Style", "vertical-align: middle;");
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
            }
            ));
            __builder.CloseComponent();
        }
    }
}
