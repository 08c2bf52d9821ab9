/*
 * Renders a MudBlazor dialog that casts one vote for a contest item after a Turnstile captcha
 * check. The _state field drives both content and buttons: Input shows the prompt, an optional
 * email field and the captcha, InProgress shows a spinner, and Success or Error shows an alert.
 * Confirm is enabled only once the captcha holds a token. OnSubmit switches to InProgress, then
 * DoSubmit posts the item id, a voter identifier and the token, and maps the HTTP status to the
 * final state. Buttons render only in the Input state.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Elnebex.Lib.Objects.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
namespace Elnebex.Web.Client.Shared.Dialogs;

public class VoteDialog : ComponentBase
{
    [Inject]
    private ElnebexClientController Controller { get; set; } = null!;

    [CascadingParameter]
    private MudDialogInstance? Dialog { get; set; }

    [Parameter]
    public string ItemId { get; set; } = null!;

    [Parameter]
    public string? ItemName { get; set; }

    /// <summary>
    /// Filled by the email field and used as the voter identifier only when the user is not logged
    /// in.
    /// </summary>
    private string? _email;

    /// <summary>
    /// This is captured after the first render and stays null until then. Both the Confirm button
    /// and OnSubmit read its Token.
    /// </summary>
    private TurnstileWidget? _captcha;

    private VoteState _state = VoteState.Input;

    private string? _error;
    /// <summary>
    /// This always changes together with _error and sets the alert colour in the Error state.
    /// </summary>
    private Severity _errorSeverity;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        // Casting the method groups to RenderFragment lets MudDialog call them with its own
        // builder on every render.
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        switch (_state)
        {
            case VoteState.Input:
                // Without an item name, a generic line is shown instead of the bold name.
                if (string.IsNullOrEmpty(ItemName))
                {
                    builder.OpenComponent<MudText>(10);
                    builder.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(12, "Submitting your vote...");
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudText>(13);
                    builder.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(15, "Submitting your vote for ");
                        text.OpenElement(16, "strong");
                        text.AddContent(17, ItemName);
                        text.CloseElement();
                        text.AddContent(18, "...");
                    }));
                    builder.CloseComponent();
                }

                builder.OpenComponent<MudText>(19);
                builder.AddAttribute(20, "Class", "mt-2");
                builder.AddAttribute(21, "ChildContent", (RenderFragment)BuildLoginInfo);
                builder.CloseComponent();

                builder.OpenComponent<TurnstileWidget>(22);
                builder.AddAttribute(23, "Action", "vote");
                // Confirm's Disabled value is read at render time. Without this re-render, the
                // button would stay disabled after the captcha produced a token.
                builder.AddAttribute(24, "OnTokenChanged", EventCallback.Factory.Create<string>(this, _ => StateHasChanged()));
                // This captures the widget instance so its Token can be read outside the render
                // tree.
                builder.AddComponentReferenceCapture(25, component => _captcha = (TurnstileWidget)component);
                builder.CloseComponent();
                break;

            case VoteState.InProgress:
                builder.OpenComponent<MudProgressCircular>(40);
                builder.AddAttribute(41, "Style", "margin:auto;");
                builder.AddAttribute(42, "Class", "mx-8");
                builder.AddAttribute(43, "Indeterminate", true);
                builder.AddAttribute(44, "Size", Size.Large);
                builder.CloseComponent();
                break;

            case VoteState.Success:
                builder.OpenComponent<MudAlert>(50);
                builder.AddAttribute(51, "Severity", Severity.Success);
                builder.AddAttribute(52, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(53, "Vote for ");
                    alert.OpenElement(54, "strong");
                    alert.AddContent(55, ItemName);
                    alert.CloseElement();
                    alert.AddContent(56, " submitted successfully!");
                }));
                builder.CloseComponent();
                break;

            case VoteState.Error:
                builder.OpenComponent<MudAlert>(60);
                // A repeat vote (409) is shown as a warning, and all other failures as errors.
                builder.AddAttribute(61, "Severity", _errorSeverity);
                builder.AddAttribute(62, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(63, _error);
                }));
                builder.CloseComponent();
                break;
        }
    }

    private void BuildLoginInfo(RenderTreeBuilder builder)
    {
        // Logged-in users are identified by their account, so the email field is not shown.
        if (Controller.IsLoggedIn())
        {
            builder.AddMarkupContent(30, "<p><strong>You are currently logged in!</strong> Your account is eligible for the voter prize draw.\n</p>");
            return;
        }

        builder.OpenElement(31, "p");
        builder.AddMarkupContent(32, "<strong>You are not logged in!</strong>\nEnter your email to participate in the voter prize draw (optional):\n");
        builder.OpenComponent<MudTextField<string>>(33);
        builder.AddAttribute(34, "Label", "Email");
        builder.AddAttribute(35, "Value", _email);
        // Value and ValueChanged together form a manual two-way binding to _email.
        builder.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _email = value));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        if (_state == VoteState.Input)
        {
            builder.OpenComponent<MudButton>(70);
            builder.AddAttribute(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(73, "Cancel");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(74);
            // Confirm stays disabled while the token is null, empty or whitespace.
            builder.AddAttribute(75, "Disabled", string.IsNullOrWhiteSpace(_captcha?.Token));
            builder.AddAttribute(76, "Color", Color.Success);
            builder.AddAttribute(77, "Variant", Variant.Filled);
            builder.AddAttribute(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmit));
            builder.AddAttribute(79, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(80, "Confirm");
            }));
            builder.CloseComponent();
        }
    }

    private async Task DoSubmit(string token)
    {
        try
        {
            // For an anonymous user who typed nothing, this is null and is replaced below.
            var email = _email;
            if (Controller.IsLoggedIn())
            {
                // A logged-in user is identified by their user id string, not the typed email. If
                // RefreshUserInfo returns null, this becomes null and falls through to the
                // anonymous id.
                email = (await Controller.RefreshUserInfo())?._id.ToString();
            }

            // The GUID gives each anonymous voter without an email a distinct identifier.
            email ??= $"ANON_{Guid.NewGuid()}";

            // A fresh client is created per submit and disposed when the method ends.
            using var httpClient = new HttpClient();
            var result = await httpClient.PostAsJsonAsync(Pages.ContestPage.UrlContestVote, new
            {
                contest_id = ItemId,
                email = email,
                turnstile_token = token,
            });

            // These are the defaults before the status check, and every switch case then sets its
            // own state.
            _state = VoteState.Error;
            _errorSeverity = Severity.Error;
            _error = "An error occurred";

            switch (result.StatusCode)
            {
                // Only 200 counts as success. A 201 or 204 falls to the default branch and shows
                // an error with its status name.
                case System.Net.HttpStatusCode.OK:
                    _state = VoteState.Success;
                    break;
                case System.Net.HttpStatusCode.BadRequest:
                    _error = "Invalid token";
                    _errorSeverity = Severity.Error;
                    _state = VoteState.Error;
                    break;
                // A conflict means this identifier has already voted.
                case System.Net.HttpStatusCode.Conflict:

                    _error = "You have already voted in this contest.";
                    _errorSeverity = Severity.Warning;
                    _state = VoteState.Error;
                    break;
                default:
                    _error = $"An error occurred: {result.StatusCode}";
                    _errorSeverity = Severity.Error;
                    _state = VoteState.Error;
                    break;
            }
        }
        catch (Exception e)
        {
            // Any exception, such as a network failure, is reported by its type name only.
            _error = $"An error occurred: {e.GetType().Name}";
            _errorSeverity = Severity.Error;
            _state = VoteState.Error;
        }
        // The state changed after awaits, so the dialog must be re-rendered to show the result.
        StateHasChanged();
    }

    private void OnCancel(MouseEventArgs obj)
    {
        Dialog.Cancel();
    }

    private async Task OnSubmit(MouseEventArgs obj)
    {
        // Rendering InProgress before the await shows the spinner and removes both buttons, which
        // blocks a second click.
        _state = VoteState.InProgress;
        StateHasChanged();

        // This is empty if no widget was captured, though Confirm is disabled in that case anyway.
        var captchaToken = _captcha?.Token ?? "";

        await DoSubmit(captchaToken);
    }

    private enum VoteState
    {
        Input,
        InProgress,
        Success,
        Error,
    }
}
