/*
 * Shows license text read from an embedded resource and closes by cancelling, so the caller gets
 * no Ok result.
 */
using System.IO;
using System.Reflection;
using Elnebex.Utils;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Elnebex.Web.Client.Shared.Dialogs;

public partial class LicenseDialog : ComponentBase
{
    // Passed from the dialog service
    [CascadingParameter] MudDialogInstance MudDialog { get; set; }

    public string LicenseText;
    //==========================================================================

    protected override void OnInitialized()
    {
        using StreamReader reader = AssemblyExt.LoadStreamReaderFromResource(Assembly.GetExecutingAssembly(), "text.license.txt");

        // The text is read synchronously during initialization, so LicenseText is filled before
        // the first render, and the reader is disposed when the method returns.
        LicenseText = reader.ReadToEnd();
    }

    //==========================================================================

    private void OnCloseClick()
    {
        MudDialog.Cancel();
    }
}
