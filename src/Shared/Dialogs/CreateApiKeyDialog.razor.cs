/*
 * Collects an optional day count and a captcha token, then closes the dialog with a
 * CreateKeyRequest as its Ok result. Submit keeps the dialog open while the request's CaptchaToken
 * is null. OnToken closes it as soon as a non-null token arrives, so completing the captcha alone
 * can finish the dialog.
 */
using Elnebex.Lib.Objects.Api;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Elnebex.Web.Client.Shared.Dialogs;

public partial class CreateApiKeyDialog : ComponentBase
{
    // Passed from the dialog service
    [CascadingParameter] MudDialogInstance MudDialog { get; set; }
    [Inject] private IDialogService Dialog { get; set; }

    public int? Days { get; set; } = null;

    private TurnstileWidget _captcha;
    
    private void Submit()
    {
        CreateKeyRequest req = new CreateKeyRequest(Days, _captcha?.Token);
        if (req.CaptchaToken == null)
        {
            // ShowMessageBox is not awaited, so Submit returns at once and the dialog stays open
            // behind the message box.
            Dialog.ShowMessageBox("Error", "Please complete the captcha", "OK");
            return;
        }

        MudDialog.Close(DialogResult.Ok(req));
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }
    
    private void OnToken(string token)
    {
        if (token != null)
        {
            var request = new CreateKeyRequest(Days, token);
            MudDialog.Close(DialogResult.Ok(request));
        }
    }
}
