/*
 * Redeems a login token from the page URL for an API key, then sends the user to /account whatever
 * the outcome, showing only a loading indicator meanwhile. OnInitializedAsync skips the work when
 * not client side or when already logged in. Otherwise it builds an AuthRedeemTask from the stored
 * local secret and the token, and hands OnSuccess and OnFailure to RunBoundTask as callbacks.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Elnebex.Lib;
using Elnebex.Lib.Objects.Api;
using Elnebex.Web.Client.ProcessingTasks;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages
{
    [Route("/login")]
    public class Login : ElnebexComponent
    {
        [Inject]
        private ElnebexClientInfo Info { get; set; }

        [Inject]
        private NavigationManager Nav { get; set; }

        private const string MessageFailedToLogin =
            "Failed to log in. Maybe the link has expired, has already been used, or this device is not the one that requested the link.";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BigLoading>(0);
            builder.AddAttribute(1, "Text", "Logging in...");
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Outside the client nothing is redeemed, so the loading text simply stays on screen.
            if (!Info.IsClientSide)
            {
                return;
            }

            if (Controller.IsLoggedIn())
            {
                Controller.Display("Already logged in");
                NavigateToAccount();
                return;
            }

            var task = new AuthRedeemTask(Controller.AccountApiClient, new AuthRedeem(
                Controller.State.Persistent.LocalSecret,
                GetTokenFromQueryString()));
            await RunBoundTask<AuthRedeemResult>(RetryParameters.DefaultNetwork, task, OnSuccess, OnFailure);
        }

        private void OnFailure(Exception obj)
        {
            // A 400 response gets the explanatory message; any other error is shown as it is.
            if (obj is HttpRequestException ex && ex is { StatusCode: HttpStatusCode.BadRequest })
            {
                Controller.Display(MessageFailedToLogin, Severity.Error);
            }
            else
            {
                Controller.DisplayError(obj);
            }

            NavigateToAccount();
        }

        private void OnSuccess(AuthRedeemResult obj)
        {
            // A reply without a key counts as a failed login rather than as an error.
            if (obj.ApiKey != null)
            {
                Controller.LoginWithKey(obj.ApiKey);
            }
            else
            {
                Controller.Display(MessageFailedToLogin, Severity.Error);
            }

            NavigateToAccount();
        }

        private void NavigateToAccount()
        {
            Nav.NavigateTo("/account");
        }

        private string GetTokenFromQueryString()
        {
            var uri = new Uri(Nav.Uri);
            // The value comes back URL-decoded. If there is no token parameter, the indexer
            // returns null, and that null is sent in the request.
            return HttpUtility.ParseQueryString(uri.Query)["token"];
        }
    }
}
