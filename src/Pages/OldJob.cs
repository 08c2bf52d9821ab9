/*
 * Shows a generated image for a job Id together with the prompt that produced it. The image source
 * is the output address built from Id. The prompt is read from JSON fetched from the matching
 * input address once parameters are set, and only when Info reports client-side execution. Until
 * Prompt is assigned, a small spinner is shown under the image. After a client-side fetch Prompt
 * is never null, so the spinner gives way to the prompt text, which is empty when the fetch
 * failed.
 */
using System.Net.Http.Json;
using Elnebex.Lib;
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

public class OldJob : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MyTitle>(0);
        builder.AddAttribute(1, "HeadTitle", "Elnebex");
        builder.AddAttribute(2, "Descr", "Image generated on Elnebex");
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(3);
        builder.AddAttribute(4, nameof(MudStack.AlignItems), AlignItems.Center);
        builder.AddAttribute(5, nameof(MudStack.ChildContent), (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudImage>(6);
            stack.AddAttribute(7, nameof(MudImage.Style), "max-height:512px");
            stack.AddAttribute(8, nameof(MudImage.Elevation), 8);
            stack.AddAttribute(9, nameof(MudImage.ObjectFit), ObjectFit.Contain);
            stack.AddAttribute(10, nameof(MudImage.Fluid), true);
            stack.AddAttribute(11, nameof(MudImage.Src), OutputUrl);
            stack.CloseComponent();

            // Prompt is null only before the client fetch finishes, or for good when not on the
            // client, so the spinner marks a pending fetch; return leaves this child fragment, not
            // BuildRenderTree, so the image above is always emitted.
            if (Prompt is null)
            {
                stack.OpenComponent<MudProgressCircular>(12);
                stack.AddAttribute(13, nameof(MudProgressCircular.Indeterminate), true);
                stack.AddAttribute(14, nameof(MudProgressCircular.Size), Size.Small);
                stack.CloseComponent();
                return;
            }

            stack.OpenComponent<MudText>(15);
            stack.AddAttribute(16, nameof(MudText.Typo), Typo.h6);
            stack.AddAttribute(17, nameof(MudText.ChildContent), (RenderFragment)(text => text.AddContent(18, Prompt)));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    [Parameter] public string Id { get; set; }

    private string InputUrl => $"https://files.imagestudio.example/i/{Id}";

    private string OutputUrl => $"https://files.imagestudio.example/o/{Id}";

    private string Prompt { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        // Outside the client no request is made, so Prompt stays null and the spinner stays
        // visible.
        if (!Info.IsClientSide)
            return;

        try
        {
            var input = await Http.GetFromJsonAsync<InputType>(InputUrl);
            // If the JSON has no Input object this line throws, and the catch below handles it
            // like a failed request.
            Prompt = input.Input.Prompt;
        }
        catch (Exception e)
        {
            Console.WriteLine($@"Exception while fetching job: {e}");
        }

        // Normalising to an empty string ends the spinner even when the request or the JSON read
        // threw.
        if (Prompt is null)
            Prompt = "";

        StateHasChanged();
    }

    [Inject] private Elnebex.Web.Shared.ElnebexClientInfo Info { get; set; }
    [Inject] private HttpClient Http { get; set; }
    [Inject] private NavigationManager Nav { get; set; }

    class InputType
    {
        public Input Input { get; set; }
    }

    class Input
    {
        public string Prompt { get; set; }
    }
}
