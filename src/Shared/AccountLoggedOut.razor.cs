/*
 * Runs the logged-out login form, which checks an email, gets a captcha token from a Turnstile
 * widget and requests an emailed login link. OnElnebexInitialized creates a .NET reference to this
 * component. On the first client-side render, that reference is passed to Turnstile.Render so
 * JavaScript can call OnTurnstileSuccess with a token. TaskFactory uses that token once to build a
 * RequestAuthLinkTask, and Callback turns the response status into a message box.
 * OnElnebexDisposed releases the reference and the widget.
 */
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using Elnebex.Lib.Objects.Api;
using Elnebex.Lib.Objects.Enums;
using Elnebex.Web.Client;
using Elnebex.Web.Client.ProcessingTasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using static Elnebex.Lib.RetryParameters;

namespace Elnebex.Web.Client.Shared;

public partial class AccountLoggedOut : ElnebexComponent
{
    [Inject] private TurnstileService Turnstile { get; set; }
    [Inject] private IDialogService Dialog { get; set; }
    [Inject] private ElnebexClientController Controller { get; set; }
    [Inject] private NavigationManager Nav { get; set; }

    /// <summary>
    /// The random suffix gives each instance its own container id, so the "#" selector passed to
    /// Render finds only this component's element.
    /// </summary>
    private readonly string TurnstileContainerId = $"elnebex-login-turnstile-{Random.Shared.NextInt64()}";
    private MudTextField<string> _emailInput;
    private DotNetObjectReference<AccountLoggedOut> _self;
    /// <summary>
    /// Stays null until the widget is rendered, so the reset and remove calls below check it first.
    /// </summary>
    private string _turnstileWidgetId = null;

    private string Email { get; set; }
    private string TurnstileToken { get; set; }

    /// <summary>
    /// Null or empty input returns false right away; otherwise the MailAddress constructor throws
    /// on a malformed address, and the catch turns that into false, so "a@b" passes and "abc"
    /// fails.
    /// </summary>
    private static bool IsEmailValid(string email)
    {
        if (string.IsNullOrEmpty(email))
        {
            return false;
        }

        try
        {
            _ = new MailAddress(email);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private async Task Login()
    {
        if (!IsEmailValid(Email))
        {
            await Dialog.ShowMessageBox("Error", "Please enter a valid email address", "OK");
            return;
        }

        var localSecret = Controller.State.Persistent.LocalSecret;
        // Hashes the UTF-8 bytes of the local secret with SHA-256 and writes the 32-byte digest as
        // 64 uppercase hex characters.
        var clientTokenHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(localSecret)));
        var turnstileToken = "a";
        
        var request = new PostAuthLinkRequest { Input = new MagicAuthRequest(Email, clientTokenHash, turnstileToken) };
        
        int i = 0;
        while (!DisposeToken.IsCancellationRequested)
        {
            Console.WriteLine($"{i}");
            await Task.Delay(1000);
            i++;
        }
    }

    private void Callback(AuthResponse response)
    {
        // Any status not listed throws ArgumentOutOfRangeException instead of showing a generic
        // message.
        var message = response.Status switch
        {
            MagicRequestStatus.SUCCESS => "Login link sent!\n\nPlease check your email inbox. If you don't see the email, be sure to check your spam folder just in case.",
            MagicRequestStatus.ERROR_INVALID_EMAIL => "Invalid email address",
            MagicRequestStatus.ERROR_INVALID_TURNSTILE => "Invalid captcha",
            MagicRequestStatus.ERROR_TOO_MANY_RECENT_REQUESTS => "Too many requests for this email address recently.",
            MagicRequestStatus.ERROR_INVALID_CLIENT_TOKEN_HASH => "Invalid client token hash",
            _ => throw new ArgumentOutOfRangeException()
        };
        var emoji = response.Status == MagicRequestStatus.SUCCESS ? "✅" : "❌";
        DialogService.ShowMessageBox("Login", emoji + " " + message, "OK");
    }

    /// <summary>
    /// After showing an error it returns null without building a task, when the email is invalid or
    /// no captcha token has arrived yet.
    /// </summary>
    private IProcessingTask<AuthResponse> TaskFactory()
    {
        if (!IsEmailValid(Email))
        {
            DialogService.ShowMessageBox("Error", "Please enter a valid email address", "OK");
            return null;
        }
        
        if (string.IsNullOrEmpty(TurnstileToken))
        {
            DialogService.ShowMessageBox("Error", "The captcha returned an error. Please try again.", "OK");
            return null;
        }
        
        var clientTokenHash = Controller.GetClientTokenHash();
        var turnstileToken = TurnstileToken;
        // A token is used once, so clearing it and resetting the widget means a second submit
        // needs a fresh solve.
        TurnstileToken = null; // Invalidate the token
        
        if (_turnstileWidgetId != null)
        {
            Turnstile.ResetWidgetId(_turnstileWidgetId);
        }
        StateHasChanged();
        
        var input = new MagicAuthRequest(Email, clientTokenHash, turnstileToken);
        return new RequestAuthLinkTask(Controller.AccountApiClient, input);
    }
    
    /// <summary>
    /// The attribute lets the JavaScript side call this through the reference passed to Render.
    /// </summary>
    [JSInvokable]
    public void OnTurnstileSuccess(string token)
    {
        // Called from JavaScript when Turnstile verification succeeds
        Console.WriteLine("OnTurnstileSuccess");
        TurnstileToken = token;
        StateHasChanged();
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs only once and only on the client, so the widget is rendered a single time.
        if (firstRender && Info.IsClientSide)
        {
            Console.WriteLine("Turnstile: initializing...");
            await Turnstile.WaitUntilReady();
            
            Console.WriteLine("Turnstile: ready, rendering...");
            _turnstileWidgetId = Turnstile.Render(
                selector: "#" + TurnstileContainerId,
                dotNetReference: _self,
                sitekey: App.Conf.TurnstileSiteKey,
                action: "login",
                theme: "dark"
            );
        }
    }

    protected override void OnElnebexInitialized()
    {
        _self = DotNetObjectReference.Create(this);
    }
    protected override void OnElnebexDisposed()
    {
        Console.WriteLine("Dispose Turnstile");
        // Once the reference is disposed, JavaScript can no longer call back into a component that
        // is gone.
        _self?.Dispose();
        _self = null;
        if (_turnstileWidgetId != null)
        {
            Turnstile.RemoveWidgetId(_turnstileWidgetId);
        }
    }
}
