/*
 * Shows a scrollable dialog that lays out one product view per element of Products in a wrapping
 * flex row, with a single Cancel button to dismiss it. When Products is null, the row is rendered
 * empty. Dispose only records that the component was disposed.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Elnebex.Lib.Teemill;
using Elnebex.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Elnebex.Web.Client.Shared.Dialogs;

public class TeemillDialog: ComponentBase, IDisposable
{
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    [Parameter]
    public Guid CollectionId { get; set; }

    /// <summary>
    /// Read during rendering; each element is passed whole to its own product view.
    /// </summary>
    private TeemillProductResponse[] Products;
    private bool _disposed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "Style", "max-height: 80vh;  overflow-y: auto;");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "d-flex gap-4 flex-wrap");
            content.AddAttribute(5, "style");
            if (Products != null)
            {
                // The loop reuses sequence numbers 6 to 9 for every product, so the diff matches
                // items by their position in the array rather than by key.
                foreach (var product in Products)
                {
                    content.OpenElement(6, "div");
                    content.AddAttribute(7, "class");
                    content.OpenComponent<TeemillProductView>(8);
                    content.AddAttribute(9, "Product", product);
                    content.CloseComponent();
                    content.CloseElement();
                }
            }
            content.CloseElement();
        }));
        builder.AddAttribute(10, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(11);
            actions.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(13, "ChildContent", (RenderFragment)(button => button.AddContent(14, "Cancel")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Closes the dialog with a canceled result, so the caller's awaited result reports
    /// cancellation.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Sets the flag when the component is removed from the render tree.
    /// </summary>
    public void Dispose() => _disposed = true;
}
