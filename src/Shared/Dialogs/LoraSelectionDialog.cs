/*
 * Renders a modal dialog in which the user edits a fixed array of LoRA entries, each made of a
 * SHA256 hash and a strength, and then confirms. The tree is built by hand: the outer dialog takes
 * one fragment for the content, which draws an introduction and then one card per array entry, and
 * another fragment for the actions, which holds a single Ok button. Field edits write straight
 * back into the elements of Data, so the array the Ok button returns as the result is the one the
 * caller passed in, now changed. When IsFree is set, every card after the first is covered by an
 * overlay.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Elnebex.Web.Client.Shared.Dialogs;

public class LoraSelectionDialog : ComponentBase
{
    /// <summary>
    /// Inner SVG markup passed as the icon of the overlay drawn on locked cards.
    /// </summary>
    private const string PowerModeIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,21h-1l1-7H7.5c-0.88,0-0.33-0.75-0.31-0.78C8.48,10.94,10.42,7.54,13.01,3h1l-1,7h3.51c0.4,0,0.62,0.19,0.4,0.66 C12.97,17.55,11,21,11,21z\"/></g>";

    /// <summary>
    /// Cascaded by the hosting dialog; used here only to close the dialog with its result.
    /// </summary>
    [CascadingParameter] private MudDialogInstance Dialog { get; set; }
    [Parameter]
    public LoraInputData[] Data { get; set; }
    [Parameter]
    public bool IsFree { get; set; }
    [Parameter]
    public string CivitBaseModel { get; set; }
    [Parameter]
    public long MaxLoraMB { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "Style", "max-height: 80vh;  overflow-y: auto;");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderDialogContent);
        // Sequence 71 comes after the numbers 3 to 70 used inside the content fragments, so each
        // source position keeps its own stable number for render diffing.
        builder.AddAttribute(71, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(3);
        builder.AddAttribute(4, "Class", "mb-4");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudText>(6);
            container.AddAttribute(7, "Typo", Typo.body2);
            container.AddAttribute(8, "ChildContent", (RenderFragment)RenderIntroduction);
            container.CloseComponent();
        }));
        builder.CloseComponent();

        if (Data != null)
        {
            for (var i = 0; i < Data.Length; i++)
            {
                // Copies the loop counter because the card lambda runs later, during rendering.
                // Capturing i itself would see its final value, Data.Length, and index past the
                // end.
                var index = i;
                builder.OpenComponent<MudCard>(33);
                builder.AddAttribute(34, "Elevation", 8);
                builder.AddAttribute(35, "Class", "mb-3 px-2 pb-2");
                // Relative positioning makes the card the containing block for the absolute
                // overlay, so the overlay covers only this card.
                builder.AddAttribute(36, "Style", "position: relative;");
                builder.AddAttribute(37, "ChildContent", (RenderFragment)(card => RenderLoraCard(card, index)));
                builder.CloseComponent();
            }
        }
    }

    private void RenderIntroduction(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(9, "<p><strong>What is a LoRA?</strong></p>\n                ");
        builder.AddMarkupContent(10, "<p>A LoRA is an extension that modifies the behavior of the AI to teach it a new concept, style, character, or object.</p>\n                ");
        builder.OpenElement(11, "p");
        builder.AddMarkupContent(12, "\n                    You can import LoRAs from ");
        builder.OpenComponent<MudLink>(13);
        builder.AddAttribute(14, "Href", "https://civitai.com/");
        builder.AddAttribute(15, "Target", "_blank");
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(link => link.AddContent(17, "CivitAI")));
        builder.CloseComponent();
        builder.AddMarkupContent(18, " into\n                    Elnebex.<br>\n                    Just copy the SHA256 hash of the LoRA you want to import:<br>\n                    ");
        builder.OpenComponent<MudImage>(19);
        builder.AddAttribute(20, "Src", "/img/civit_sha256.png");
        builder.AddAttribute(21, "Class", "mud-paper-outlined my-1");
        builder.AddAttribute(22, "Style", "max-width:100%; height: 25px;");
        builder.CloseComponent();
        builder.AddMarkupContent(23, "<br>\n                    And paste it below. It will be downloaded automatically on-the-fly. Make sure it is of type \"LORA\", \"Base Model: ");
        // The base model and the size are added as text content, so they are encoded and not
        // parsed as markup.
        builder.AddContent(24, CivitBaseModel);
        builder.AddContent(25, "\" and \"Size < ");
        builder.AddContent(26, MaxLoraMB);
        builder.AddMarkupContent(27, " MB\".\n                    ");
        builder.OpenComponent<MudLink>(28);
        builder.AddAttribute(29, "Href", "https://youtu.be/ucgGAsT-N6A");
        builder.AddAttribute(30, "Target", "_blank");
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(link => link.AddContent(32, "Example video")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderLoraCard(RenderTreeBuilder builder, int index)
    {
        // With IsFree and three entries, index 0 renders plain and indexes 1 and 2 get the
        // overlay. The fields below are still rendered underneath it.
        if (index > 0 && IsFree)
        {
            builder.OpenComponent<MudOverlay>(38);
            builder.AddAttribute(39, "Visible", true);
            builder.AddAttribute(40, "DarkBackground", true);
            builder.AddAttribute(41, "Absolute", true);
            builder.AddAttribute(42, "Style", "");
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(overlay =>
            {
                overlay.OpenElement(44, "p");
                overlay.AddAttribute(45, "class", "d-flex align-center");
                overlay.OpenComponent<MudIcon>(46);
                overlay.AddAttribute(47, "Icon", PowerModeIcon);
                overlay.AddAttribute(48, "Color", Color.Success);
                overlay.AddAttribute(49, "Class", "mr-1");
                overlay.CloseComponent();
                overlay.AddContent(50, " Available in Power Mode");
                overlay.CloseElement();
            }));
            builder.CloseComponent();
        }

        // Numbers the label from one, so index 0 reads "LoRA 1 SHA256 Hash".
        var label = $"LoRA {index + 1} SHA256 Hash";
        builder.OpenComponent<MudTextField<string>>(51);
        builder.AddAttribute(52, "Label", label);
        // Immediate with a 250 ms debounce pushes the value while the user types, once per pause,
        // instead of only when the field loses focus.
        builder.AddAttribute(53, "Immediate", true);
        builder.AddAttribute(54, "DebounceInterval", 250d);
        builder.AddAttribute(55, "Value", Data[index].LoraId);
        // Writes the typed hash into the caller's entry, which also feeds the info viewer below on
        // the next render.
        builder.AddAttribute(56, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Data[index].LoraId = value));
        builder.CloseComponent();
        builder.AddMarkupContent(57, "\n                    ");
        builder.OpenComponent<MudNumericField<decimal>>(58);
        builder.AddAttribute(59, "Label", "Strength");
        builder.AddAttribute(60, "Immediate", true);
        builder.AddAttribute(61, "DebounceInterval", 100d);
        // The field keeps strength between -2 and 2 and steps it by 0.1.
        builder.AddAttribute(62, "Min", -2m);
        builder.AddAttribute(63, "Max", 2m);
        builder.AddAttribute(64, "Step", 0.1m);
        builder.AddAttribute(65, "Class", "mb-2");
        builder.AddAttribute(66, "Value", Data[index].LoraStrength);
        builder.AddAttribute(67, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => Data[index].LoraStrength = value));
        builder.CloseComponent();
        builder.AddMarkupContent(68, "\n                    ");
        builder.OpenComponent<ModelInfoViewer>(69);
        // Receives the entry's current hash, so it gets the new id after each debounced edit.
        builder.AddAttribute(70, "IdSha256", Data[index].LoraId);
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(72);
        builder.AddAttribute(73, "Color", Color.Primary);
        builder.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddAttribute(75, "ChildContent", (RenderFragment)(button => button.AddContent(76, "Ok")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs before the first render and again each time the parent supplies parameters, logging the
    /// entry count to the console.
    /// </summary>
    protected override void OnParametersSet() {
        Console.WriteLine($"Open Lora Selection Dialog: { Data.Length } items");
    }

    private void OnClick()
    {
        // Returns the same Data array the dialog was given, now holding the edited hashes and
        // strengths. No cancel button is rendered, so this is the only close action offered.
        Dialog.Close(DialogResult.Ok(Data));
    }
}
