/*
 * Callback selects all the text in the bound text field.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Elnebex.Web.Client.Shared;

public partial class IdView
{
    private MudTextField<string> _textField;

    [Parameter]
    public string? Value { get; set; }
    
    private async Task Callback()
    {
        await _textField.SelectAsync();
    }
}
