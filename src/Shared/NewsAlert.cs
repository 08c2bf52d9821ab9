/*
 * Shows a dismissible MudBlazor alert around the caller's content and hides it once the visitor
 * has closed it. Closing stores a key derived from Id in synchronous browser local storage, and
 * every render checks for that key. Without an Id no distinct key exists, so a warning alert is
 * drawn instead.
 */
using Blazored.LocalStorage;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Shared;

public class NewsAlert : ComponentBase
{
    [Parameter] public Variant Variant { get; set; }
    [Parameter] public Severity Severity { get; set; } = Severity.Info;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Id { get; set; }

    [Parameter] public string Icon { get; set; } = "<g><rect fill=\"none\" height=\"24\" width=\"24\" x=\"0\"/></g><g><g><g><path d=\"M20,4H4C2.89,4,2.01,4.89,2.01,6L2,18c0,1.11,0.89,2,2,2h16c1.11,0,2-0.89,2-2V6C22,4.89,21.11,4,20,4z M8.5,15H7.3 l-2.55-3.5V15H3.5V9h1.25l2.5,3.5V9H8.5V15z M13.5,10.26H11v1.12h2.5v1.26H11v1.11h2.5V15h-4V9h4V10.26z M20.5,14 c0,0.55-0.45,1-1,1h-4c-0.55,0-1-0.45-1-1V9h1.25v4.51h1.13V9.99h1.25v3.51h1.12V9h1.25V14z\"/></g></g></g>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A blank Id would reduce the storage key to the bare prefix, so one dismissal would hide
        // every such alert.
        if (string.IsNullOrWhiteSpace(Id))
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddAttribute(1, nameof(MudAlert.Severity), Severity.Normal);
            builder.AddAttribute(2, nameof(MudAlert.ChildContent), (RenderFragment)(content =>
                content.AddMarkupContent(3, "\n        WARNING: news alert ID not set\n    ")));
            builder.CloseComponent();
            return;
        }

        if (!IsDismissed())
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "data-nosnippet");
            builder.OpenComponent<MudAlert>(6);
            builder.AddAttribute(7, nameof(MudAlert.Variant), Variant);
            builder.AddAttribute(8, nameof(MudAlert.Severity), Severity);
            builder.AddAttribute(9, nameof(MudAlert.Dense), true);
            builder.AddAttribute(10, nameof(MudAlert.Square), true);
            builder.AddAttribute(11, nameof(MudAlert.Icon), Icon);
            builder.AddAttribute(12, nameof(MudAlert.ShowCloseIcon), true);
            // Because the callback is bound to this component, Blazor re-renders it after Dismiss
            // runs, and IsDismissed then finds the new key and omits the alert.
            builder.AddAttribute(13, nameof(MudAlert.CloseIconClicked), EventCallback.Factory.Create<MudAlert>(this, Dismiss));
            builder.AddAttribute(14, nameof(MudAlert.ChildContent), (RenderFragment)(content =>
                content.AddContent(15, ChildContent)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The Id is appended unchanged, so two alerts with equal Ids share a dismissal.
    /// </summary>
    private string GetStorageId() => "com.elnebex.newsalert." + Id;

    private bool IsDismissed()
    {
        // Local storage is only read on the client side; elsewhere the alert renders even for a
        // visitor who already dismissed it.
        if (!Info.IsClientSide)
        {
            return false;
        }

        // Only the key's presence counts; the stored value true is never read back.
        return LocalStorage.ContainKey(GetStorageId());
    }

    private void Dismiss()
    {
        LocalStorage.SetItem(GetStorageId(), true);
    }

    [Inject] ElnebexClientInfo Info { get; set; } = null!;

    [Inject] ISyncLocalStorageService LocalStorage { get; set; } = null!;
}
