/*
 * Holds injected services and two helpers for the component's markup: one tests whether the
 * current page path starts with /account, and the other navigates with a full reload.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Blazored.LocalStorage;
using Elnebex.Web.Shared;
using MudBlazor;

using Microsoft.AspNetCore.Components.Forms;

namespace Elnebex.Web.Client.Shared
{
    public partial class NewsDisplay
    {
        [Inject]
        ElnebexClientInfo Info { get; set; }

        [Inject]
        NavigationManager Nav { get; set; }

        [Inject]
        ElnebexClientController Controller { get; set; }

        private bool NotOnLoginPage()
        {
            return !new Uri(Nav.Uri).AbsolutePath.StartsWith("/account");
        }

        private void ForceNavigate(string url)
        {
            // Passing true makes the browser load the address anew instead of routing inside the
            // running app.
            Nav.NavigateTo(url, true);
        }
    }
}
