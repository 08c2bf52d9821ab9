/*
 * Shows a dialog whose content is the tutorial carousel component and whose only action is an Ok
 * button that closes the dialog with a true result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Elnebex.Web.Client.Shared.Dialogs;

public class TutorialDialog : ComponentBase
{
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            // The carousel is rendered without any parameters, so this dialog passes it no state.
            content.OpenComponent<TutorialCarousel>(2);
            content.CloseComponent();
        }));
        builder.AddAttribute(3, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(4);
            actions.AddAttribute(5, "Color", Color.Primary);
            actions.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            actions.AddAttribute(7, "ChildContent", (RenderFragment)(button => button.AddContent(8, "Ok")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Closes with an Ok result that always carries true. The caller learns only that the dialog
    /// was confirmed.
    /// </summary>
    private void OnClick() => MudDialog.Close(DialogResult.Ok(true));
}
