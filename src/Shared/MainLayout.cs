/*
 * Provides the application shell. It sets up the theme and the popover, dialog and snackbar
 * providers, then cascades the layout instance so descendant pages can call SetTitle. The shell
 * has an app bar with a drawer toggle, the title, a power switch and a conditional draw button,
 * plus a drawer with the navigation menu and a main area holding the news display and the routed
 * page body. A static JS-invokable method relays browser key-down events to subscribers of a
 * static event. The layout re-renders whenever the injected controller reports a state change,
 * subscribing at initialization and unsubscribing on dispose.
 */
using Elnebex.Web.Client.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Elnebex.Web.Client.Shared;

public class MainLayout : LayoutComponentBase, IMyLayout, IDisposable
{
    /// <summary>
    /// Starts open. It is flipped by the app-bar button and kept in sync when the drawer changes
    /// its own state through OpenChanged.
    /// </summary>
    private bool _drawerOpen = true;
    [Inject] private ElnebexClientController Controller { get; set; }
    [Inject] private ISnackbar SnackBar { get; set; }

    /// <summary>
    /// The method is static so script can call it by assembly and method name, without holding a
    /// reference to a component instance.
    /// </summary>
    [JSInvokable]
    public static void JsKeyDown(KeyboardEventArgs e)
    {
        // The null-conditional invoke makes this a no-op when nothing has subscribed.
        OnKeyDown?.Invoke(e);
    }


    /// <summary>
    /// Because the event is static, every handler stays attached until it is removed explicitly,
    /// regardless of which layout instance is alive.
    /// </summary>
    public static event Action<KeyboardEventArgs>? OnKeyDown;

    private string Title { get; set; }

    /// <summary>
    /// Pages reach this method through the cascaded layout instance. StateHasChanged is needed
    /// because the call comes from another component, not from this layout's own event handling.
    /// </summary>
    public void SetTitle(string title)
    {
        Title = title;
        StateHasChanged();
    }

    protected override void OnInitialized()
    {
        // Injected properties are already set when OnInitialized runs, so the controller is
        // available here. This subscription is paired with the removal in Dispose.
        Controller.OnStateChange += OnStateChange;
    }

    public void Dispose()
    {
        // Without unsubscribing, the controller would keep a reference to a disposed layout and
        // keep calling StateHasChanged on it.
        Controller.OnStateChange -= OnStateChange;
    }

    /// <summary>
    /// Re-rendering re-evaluates render-time checks such as IsFunctionActive, so the draw button
    /// appears or disappears as the controller state changes.
    /// </summary>
    private void OnStateChange(ClientState obj)
    {
        StateHasChanged();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // A new theme is built on every render. Dark mode is forced, and the dark palette's
        // primary colour is overridden.
        var theme = new MudBlazor.MudTheme();
        theme.PaletteDark.Primary = new MudBlazor.Utilities.MudColor("#1976D2");
        __builder.OpenComponent(0, typeof(MudBlazor.MudThemeProvider));
        __builder.AddAttribute(1, "IsDarkMode", true);
        __builder.AddAttribute(2, "Theme", theme);
        __builder.CloseComponent();
        __builder.OpenComponent(3, typeof(MudBlazor.MudPopoverProvider));
        __builder.CloseComponent();
        __builder.OpenComponent(4, typeof(MudBlazor.MudDialogProvider));
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, "\n");
        __builder.OpenComponent(6, typeof(MudBlazor.MudSnackbarProvider));
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\n\n");
        // Descendants that declare a cascading parameter of type MainLayout receive this instance.
        // That is how pages reach SetTitle.
        __builder.OpenComponent<CascadingValue<MainLayout>>(8);
        __builder.AddAttribute(9, "Value", this);
        __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
            __builder3.OpenComponent(11, typeof(MudBlazor.MudLayout));
            __builder3.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                __builder4.OpenComponent(13, typeof(MudBlazor.MudAppBar));
                __builder4.AddAttribute(14, "Fixed", true);
                __builder4.AddAttribute(15, "Elevation", 0);
                __builder4.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                {
                    __builder5.OpenComponent(17, typeof(MudBlazor.MudIconButton));
                    __builder5.AddAttribute(18, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>");
                    __builder5.AddAttribute(19, "Color", MudBlazor.Color.Inherit);
                    __builder5.AddAttribute(20, "Edge", MudBlazor.Edge.Start);
                    // The callback is created through EventCallback with this component as
                    // receiver, so Blazor re-renders after DrawerToggle without an explicit
                    // StateHasChanged.
                    __builder5.AddAttribute(21, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (e) => { DrawerToggle(); return; }));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(22, "\n            ");
                    __builder5.OpenComponent(23, typeof(MudBlazor.MudText));
                    __builder5.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                    {
                        __builder6.AddContent(25, Title);
                    }
                    ));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(26, "\n            ");
                    __builder5.OpenComponent(27, typeof(MudBlazor.MudSpacer));
                    __builder5.CloseComponent();
                    __builder5.OpenComponent(28, typeof(Elnebex.Web.Client.Shared.PowerSwitch));
                    __builder5.CloseComponent();
                    // With the MdAndUp breakpoint, MudHidden hides its content on medium and wider
                    // screens, so the draw button only shows on narrower ones.
                    __builder5.OpenComponent(29, typeof(MudBlazor.MudHidden));
                    __builder5.AddAttribute(30, "Breakpoint", MudBlazor.Breakpoint.MdAndUp);
                    __builder5.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                    {
                        // This check runs at render time only. It stays current because
                        // OnStateChange triggers a re-render on each controller update.
                        if (Controller.IsFunctionActive())
                        {
                            __builder6.OpenComponent(32, typeof(Elnebex.Web.Client.Shared.DrawButton));
                            __builder6.CloseComponent();
                        }
                    }
                    ));
                    __builder5.CloseComponent();
                }
                ));
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(33, "\n        \n        ");
                __builder4.OpenComponent(34, typeof(MudBlazor.MudDrawer));
                __builder4.AddAttribute(35, "Color", MudBlazor.Color.Surface);
                __builder4.AddAttribute(36, "Elevation", 1);
                __builder4.AddAttribute(37, "Open", _drawerOpen);
                // This two-way binding writes the drawer's own open or closed changes back into
                // _drawerOpen, so the next toggle starts from the real state.
                __builder4.AddAttribute(38, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool __value) => _drawerOpen = __value));
                __builder4.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                {
                    __builder5.OpenComponent(40, typeof(MudBlazor.MudDrawerHeader));
                    __builder5.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                    {
                        __builder6.AddMarkupContent(42, "<img alt=\"Logo\" src=\"https://static.elnebex.com/favicon_64.webp\" loading=\"lazy\" class=\"mud-image object-fill object-center rounded-lg mud-paper-outlined\" style=\"margin-right: 1rem;\" width=\"40\" height=\"40\">\n                \n                ");
                        __builder6.OpenComponent(43, typeof(MudBlazor.MudText));
                        __builder6.AddAttribute(44, "Style", "margin-top: 4px");
                        __builder6.AddAttribute(45, "Typo", MudBlazor.Typo.h6);
                        __builder6.AddAttribute(46, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder7 =>
                        {
                            __builder7.AddContent(47, "Elnebex");
                        }
                        ));
                        __builder6.CloseComponent();
                    }
                    ));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(48, "\n            ");
                    __builder5.OpenComponent(49, typeof(Elnebex.Web.Client.Shared.NavMenu));
                    __builder5.CloseComponent();
                }
                ));
                __builder4.CloseComponent();
                __builder4.AddMarkupContent(50, "\n        ");
                __builder4.OpenComponent(51, typeof(MudBlazor.MudMainContent));
                __builder4.AddAttribute(52, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder5 =>
                {
                    __builder5.OpenComponent(57, typeof(Elnebex.Web.Client.Shared.NewsDisplay));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(58, "\n            \n\n            ");
                    __builder5.OpenComponent(59, typeof(MudBlazor.MudContainer));
                    __builder5.AddAttribute(60, "MaxWidth", MudBlazor.MaxWidth.False);
                    __builder5.AddAttribute(61, "Class", "my-5 pt-5 pl-0 pr-0");
                    __builder5.AddAttribute(62, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder6 =>
                    {
                        // Body is the content of the page currently routed into this layout.
                        __builder6.AddContent(63, Body);
                    }
                    ));
                    __builder5.CloseComponent();
                    __builder5.AddMarkupContent(64, "\n\n            ");
                    // This empty container, with a large top margin, only adds space below the
                    // page content.
                    __builder5.OpenComponent(65, typeof(MudBlazor.MudContainer));
                    __builder5.AddAttribute(66, "Style", "margin-top: 250px;");
                    __builder5.CloseComponent();
                }
                ));
                __builder4.CloseComponent();
            }
            ));
            __builder3.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(67, "\n\n\n\n");
        // The message box renders nothing until ShowAsync is called on the captured reference.
        __builder.OpenComponent(68, typeof(MudBlazor.MudMessageBox));
        __builder.AddAttribute(69, "Title", "Settings");
        __builder.AddAttribute(70, "MessageContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent(71, typeof(MudBlazor.MudText));
            __builder2.AddAttribute(72, "Typo", MudBlazor.Typo.body1);
            __builder2.AddAttribute(73, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.AddMarkupContent(74, "If you want fast generation times and more options, you can buy a key through\n            RapidAPI and copy-paste it here to enjoy premium features from the Web App.");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(75, "\n        ");
            __builder2.OpenComponent(76, typeof(MudBlazor.MudTextField<System.String>));
            __builder2.AddAttribute(77, "Label", "Your API key");
            __builder2.AddAttribute(78, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(79, "AAAA-BBBB-CCCC-DDDD");
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.AddAttribute(80, "YesButton", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent(81, typeof(MudBlazor.MudButton));
            __builder2.AddAttribute(82, "Variant", MudBlazor.Variant.Outlined);
            __builder2.AddAttribute(83, "Color", MudBlazor.Color.Success);
            __builder2.AddAttribute(84, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"/>");
            __builder2.AddAttribute(85, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(86, "OK");
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        // The reference is assigned during rendering, so mbox stays null until the first render
        // has finished.
        __builder.AddComponentReferenceCapture(87, __value => { mbox = (MudBlazor.MudMessageBox)__value; });
        __builder.CloseComponent();
    }

    [Inject] private IDialogService DialogService { get; set; }

    private MudMessageBox mbox { get; set; }

    /// <summary>
    /// This relies on mbox having been captured by an earlier render. The re-render runs after the
    /// awaited ShowAsync completes.
    /// </summary>
    private async void OnButtonClicked()
    {
        await mbox.ShowAsync(new DialogOptions()
        {
            CloseButton = true, MaxWidth = MaxWidth.Medium, Position = DialogPosition.Center
        });

        StateHasChanged();
    }

    private void DrawerToggle()
    {
        // Callers go through the EventCallback, which triggers the re-render that opens or closes
        // the drawer.
        _drawerOpen = !_drawerOpen;
    }

    private void OpenSettings()
    {
    }
}
