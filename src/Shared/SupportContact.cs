/*
 * Renders a support-contact block in which a header, two disclaimer paragraphs and a prompt line
 * each appear only when their flag parameter is set, followed by a button that is always rendered.
 * Clicking the button first refreshes the current user through the injected controller. It then
 * passes that user's email and id to two JavaScript functions, one after the other. Any exception
 * from these steps is handed to the controller for display instead of escaping the click handler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace Elnebex.Web.Client.Shared
{
    public class SupportContact : ComponentBase
    {
        public const string SupportEmail = "support@helpdesk.example";
        /// <summary>
        /// Holds the same address as SupportEmail with a mailto scheme added, so changing one of
        /// these constants means changing the other to match.
        /// </summary>
        public const string Mailto = "mailto:support@helpdesk.example";

        [Inject]
        private IJSRuntime Js { get; set; }

        [Inject]
        private ElnebexClientController Controller { get; set; }

        /// <summary>
        /// With the defaults, a parent that sets no parameters gets the header and the disclaimer
        /// but not the prompt line, since ShowStandardMessage starts false.
        /// </summary>
        [Parameter]
        public bool ShowSupportDisclaimer { get; set; } = true;

        [Parameter]
        public bool ShowStandardMessage { get; set; }

        [Parameter]
        public bool ShowHeader { get; set; } = true;

        /// <summary>
        /// The integer passed to each builder call is a sequence number that lets the renderer
        /// match output between renders. These numbers must stay fixed and increasing within each
        /// fragment, so new content needs fresh numbers, such as the free range 23 to 29.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (ShowHeader)
            {
                __builder.OpenComponent<global::MudBlazor.MudText>(0);
                __builder.AddAttribute(1, "Typo", global::MudBlazor.Typo.h6);
                __builder.AddAttribute(2, "GutterBottom", true);
                __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(4, "Contact");
                }
                ));
                __builder.CloseComponent();
            }

            if (ShowSupportDisclaimer)
            {
                __builder.OpenComponent<global::MudBlazor.MudText>(5);
                __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(7, "If you have a question that is not listed here, or if you encounter a problem or bug, you can contact our support team.");
                }
                ));
                __builder.CloseComponent();
                // Adds a line break and indentation as raw markup between the two disclaimer
                // paragraphs.
                __builder.AddMarkupContent(8, "\n    ");
                __builder.OpenComponent<global::MudBlazor.MudText>(9);
                __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    // Markup content is inserted as HTML rather than escaped text, which is what
                    // makes the strong tag render in bold.
                    __builder2.AddMarkupContent(11, "<strong>IMPORTANT:</strong> please provide as many relevant details as possible such as: \n        screenshots, error messages, examples with settings (prompts / negative prompts / ...), job IDs, etc...");
                }
                ));
                __builder.CloseComponent();
            }

            if (ShowStandardMessage)
            {
                __builder.OpenComponent<global::MudBlazor.MudText>(12);
                __builder.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.AddMarkupContent(14, "\n        Click on the following button to write a message to our support team:\n    ");
                }
                ));
                __builder.CloseComponent();
            }

            __builder.OpenComponent<global::MudBlazor.MudButton>(15);
            __builder.AddAttribute(16, "Color", global::MudBlazor.Color.Default);
            __builder.AddAttribute(17, "Class", "my-2");
            __builder.AddAttribute(18, "Size", global::MudBlazor.Size.Small);
            __builder.AddAttribute(19, "Variant", global::MudBlazor.Variant.Outlined);
            // The callback is created with this component as receiver, so the component re-renders
            // once the async handler's task completes.
            __builder.AddAttribute(20, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ContactBtnClicked));
            __builder.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(22, "Write message");
            }
            ));
            __builder.CloseComponent();
            // The container has no child content and only adds bottom margin below the button.
            __builder.OpenComponent<global::MudBlazor.MudContainer>(30);
            __builder.AddAttribute(31, "Class", "mb-4");
            __builder.CloseComponent();
        }


        private async Task ContactBtnClicked()
        {
            try
            {
                // refresh user so we have up-to-date info
                var user = await Controller.RefreshUserInfo();
                // When the refresh yields null, email becomes null and name falls back to
                // "Anonymous". Otherwise the user's _id string is sent as the name, not a display
                // name.
                string email = user?.Email;
                string name = user?._id.ToString() ?? "Anonymous";
                Console.WriteLine($"Identifying user '{name}' / '{email}'");

                // The first script call is awaited before the second starts, so the activating
                // function runs only after the email and id have been passed to the identifying
                // one.
                await Js.InvokeVoidAsync("zeIdentify", email, name);
                await Js.InvokeVoidAsync("zeActivate");
            }
            catch (Exception e)
            {
                // If the refresh or either script call throws, the remaining steps are skipped and
                // the error is shown through the controller.
                Controller.DisplayError(e);
            }
        }
    }
}
