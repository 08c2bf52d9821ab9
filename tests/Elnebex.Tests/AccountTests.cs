/*
 * Drives the web client's account features through bUnit: requesting and redeeming e-mail login
 * links, the account page's balance, history and paging, API keys, logout, paid Power Mode runs
 * and pricing. Most tests run a TestHost against the shared StandIn fixture and reach into its
 * StubState to create accounts, credit balances or read issued links. A few use a ScriptedHandler
 * instead, which answers the client's HTTP calls with queued responses, so that failures, late
 * replies and released bodies can be tested. Tests that create accounts or links use fresh e-mail
 * addresses, because the fixture's state persists across the class.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Bunit;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Lib.Objects.Records;
using Elnebex.Web.Client;
using Elnebex.Web.Client.Pages;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Client.Shared.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace Elnebex.Tests;

/// <summary>Login by e-mail link, the account page, Power Mode and paid jobs, against the stand-in.</summary>
public class AccountTests : IClassFixture<StandIn>
{
    /// <summary>
    /// Upper bound for each WaitForAssertion. Rendering waits on asynchronous HTTP round trips, so
    /// a single synchronous check would be too early.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    private readonly StandIn _server;

    /// <summary>
    /// xUnit gives every test in this class the same StandIn instance through IClassFixture.
    /// Accounts, links and rate-limit counts from one test remain visible to the next.
    /// </summary>
    public AccountTests(StandIn server)
    {
        _server = server;
    }

    /// <summary>The captcha script is ready and renders widgets; tokens are handed by the test.</summary>
    private TestHost NewHost()
    {
        var ctx = new TestHost(_server);
        // Answers the captcha component's JS calls: the script reports itself ready at once.
        ctx.JSInterop.Setup<bool>("elnebexTurnstile.isReady").SetResult(true);
        // The `_ => true` matcher accepts any arguments, so every render call returns the same
        // widget id. Tests then pass tokens straight to OnTurnstileSuccess.
        ctx.JSInterop.Setup<string>("elnebexTurnstile.render", _ => true).SetResult("widget");
        return ctx;
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes. The address is therefore valid and
    /// unique, keeping StubState's per-address rate limit and ledger separate for each test.
    /// </summary>
    private static string NewEmail() => $"user{Guid.NewGuid():N}@example.com";

    /// <summary>
    /// Fills in and submits the logged-out login form, then returns the text of the result dialog.
    /// </summary>
    private static async Task<string> RequestLink(IRenderedComponent<MainLayout> cut, string email, string captcha = null)
    {
        var form = cut.FindComponent<AccountLoggedOut>();
        await form.InvokeAsync(() => form.Instance.OnTurnstileSuccess(captcha ?? "stand-in-login-" + Guid.NewGuid()));
        form.Find("input[type=email]").Change(email);
        form.FindAll("button").First(b => b.TextContent.Contains("Login")).Click();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".mud-dialog")), Wait);
        var message = cut.Find(".mud-dialog").TextContent;
        // Closing the dialog matters: the line above reads the first .mud-dialog, so a leftover
        // one would make the next call return the old message.
        cut.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == "OK").Click();
        return message;
    }

    private static IRenderedComponent<MainLayout> OpenLogin(TestHost ctx, string token)
    {
        // Navigation comes first so the Login page finds the token in the query when it renders.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/login?token=" + token);
        return ctx.RenderInLayout<Login>();
    }

    [Fact]
    public async Task LoggedOut_RequestsALoginLink_RefusesMalformedAndRepeatedRequests()
    {
        await using var ctx = NewHost();
        var cut = ctx.RenderInLayout<Account>();
        var email = NewEmail();

        // Trace: "not-an-email" fails MailAddress.TryCreate. "forged" passes the address check but
        // fails the captcha check, which runs before the rate-limit lock, so it does not count.
        // The next three requests fill MaxRequestsPerWindow (3) within the ten-minute
        // RequestWindow, and the fourth is refused.
        Assert.Contains("Please enter a valid email address", await RequestLink(cut, "not-an-email"));
        Assert.Contains("Invalid captcha", await RequestLink(cut, email, captcha: "forged"));
        Assert.Contains("Login link sent!", await RequestLink(cut, email));
        Assert.Contains("Login link sent!", await RequestLink(cut, email));
        Assert.Contains("Login link sent!", await RequestLink(cut, email));
        Assert.Contains("Too many requests for this email address recently.", await RequestLink(cut, email));
        // Refused requests return before Links is written, so exactly the three successful ones
        // left links.
        Assert.Equal(3, _server.State.Links.Count(l => l.Value.Email == email));
    }

    [Fact]
    public async Task LoginLink_LogsInOnce_OnlyOnTheDeviceThatAskedForIt()
    {
        var email = NewEmail();
        await using var other = NewHost();
        await using var ctx = NewHost();
        await RequestLink(ctx.RenderInLayout<Account>(), email);
        // Single is safe because the address is fresh and this host made one request.
        var token = _server.State.Links.Single(l => l.Value.Email == email).Key;

        // The other host's secret is not the one whose hash was sent with the request, so Redeem
        // refuses it. Used is set only after every check passes, so this failed attempt does not
        // spend the link.
        OpenLogin(other, token);
        await TestHost.WaitUntil(() => other.Services.GetRequiredService<NavigationManager>().Uri.EndsWith("/account"));
        Assert.False(other.Controller.IsLoggedIn());
        Assert.Contains(other.Services.GetRequiredService<ISnackbar>().ShownSnackbars, s => s.Message.StartsWith("Failed to log in."));

        // The requesting host redeems the same token; its secret hashes to the stored client hash.
        OpenLogin(ctx, token);
        await TestHost.WaitUntil(() => ctx.Services.GetRequiredService<NavigationManager>().Uri.EndsWith("/account"));
        Assert.True(ctx.Controller.IsLoggedIn());

        await ctx.Renderer.Dispatcher.InvokeAsync(ctx.Controller.Logout);
        // The link is now marked Used, so even the right device is refused a second time.
        OpenLogin(ctx, token);
        await TestHost.WaitUntil(() => ctx.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Any(s => s.Message.StartsWith("Failed to log in.")));
        Assert.False(ctx.Controller.IsLoggedIn());
    }

    [Fact]
    public async Task LoggedIn_ShowsBalanceAndHistory_DepositComesBackUnpaid_NewKey_Logout()
    {
        await using var ctx = NewHost();
        var email = NewEmail();
        ctx.LogIn(email, 0m);
        var cut = ctx.RenderInLayout<Account>();

        // GetOrCreateAccount opens every account with a zero "open" entry, so the fresh account
        // shows $0.0000 and exactly one history row.
        cut.WaitForAssertion(() => Assert.Equal("$0.0000", cut.FindComponent<BalanceCard>().Find(".money-amount").TextContent), Wait);
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")), Wait);
        Assert.Contains("open", cut.Find("tbody tr").TextContent);

        cut.FindAll("button").First(b => b.TextContent.Contains("Add funds")).Click();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        await TestHost.WaitUntil(() => nav.Uri.Contains("/billing/checkout?amount=10"));
        var checkout = await _server.CreateClient().GetStringAsync(new Uri(nav.Uri).PathAndQuery);
        Assert.Contains("stays unpaid", checkout);
        // The unpaid checkout leaves no deposit in the ledger, so the balance is still 0.
        Assert.Equal(0m, _server.State.GetOrCreateAccount(email).Balance);

        // Eleven credits of 1 give a ledger of 12 entries (open plus 11 deposits) and a balance of
        // 11.
        for (var i = 0; i < 11; i++)
        {
            _server.State.Credit(email, 1m);
        }
        // Clicks the history's first button to reload it, so the credits added behind its back
        // appear.
        cut.FindComponent<ElnebexHistory>().FindAll("button").First().Click();
        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll("tbody tr").Count), Wait);
        // The newest entry comes first, and its balance is 11.0000.
        Assert.Contains("11.0000", cut.Find("tbody tr").TextContent);
        // 12 entries at 10 per page: "1-10 of 12" here, and 2 rows on the last page.
        Assert.Contains("1-10 of 12", string.Concat(cut.FindComponent<MudTablePager>().Nodes.Select(n => n.TextContent)));
        cut.FindAll(".mud-table-pagination-actions button").Last().Click();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count), Wait);
        // The second of the two remaining rows is the oldest entry, the zero "open" one.
        Assert.Contains("open", cut.FindAll("tbody tr")[1].TextContent);

        cut.FindAll("button").First(b => b.TextContent.Contains("Create API key")).Click();
        // Creating a key needs a captcha first; the widget appears and the test supplies its
        // token.
        cut.WaitForAssertion(() => cut.FindComponent<TurnstileWidget>(), Wait);
        var widget = cut.FindComponent<TurnstileWidget>();
        await widget.InvokeAsync(() => widget.Instance.OnTurnstileSuccess("stand-in-createApiKey-1"));
        // A second IdView appears once the new key exists; the test reads the key from it.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindComponents<IdView>().Count), Wait);
        var newKey = cut.FindComponents<IdView>()[1].Instance.Value;
        // Same checks object identity: the new key maps to the very StubAccount held for this
        // address.
        Assert.Same(_server.State.GetOrCreateAccount(email), _server.State.FindByKey(newKey));

        cut.FindAll("button").First(b => b.TextContent.Contains("Log out")).Click();
        cut.WaitForAssertion(() => cut.FindComponent<AccountLoggedOut>());
        Assert.False(ctx.Controller.IsLoggedIn());
    }

    [Fact]
    public async Task History_FilteredByType_PagesThroughTheMatchingEntriesOnly()
    {
        await using var ctx = NewHost();
        var email = NewEmail();
        var account = _server.State.GetOrCreateAccount(email);
        // i = 0, 2, …, 20 gives 11 "deposit" entries and 11 "job" entries, plus the account's
        // "open" entry, which the filter drops.
        for (var i = 0; i < 22; i++)
        {
            _server.State.AddEntry(account, i % 2 == 0 ? "deposit" : "job", 1m, new());
        }
        ctx.LogIn(email, 0m);

        var cut = ctx.RenderInLayout<ElnebexHistory>(new() { ["FilterType"] = "deposit" });

        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll("tbody tr").Count), Wait);
        Assert.All(cut.FindAll("tbody tr"), r => Assert.Contains("deposit", r.TextContent));
        // 11 matching entries: 10 on the first page, 1 on the second.
        Assert.Contains("1-10 of 11", string.Concat(cut.FindComponent<MudTablePager>().Nodes.Select(n => n.TextContent)));
        cut.FindAll(".mud-table-pagination-actions button").Last().Click();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")), Wait);
        // The single deposit left is the oldest one (i = 0), with amount 1 and balance 1.
        Assert.Contains("1.0000", cut.Find("tbody tr").TextContent);
    }

    [Fact]
    public async Task History_Left_StopsRetryingAFailingLoad()
    {
        var handler = new ScriptedHandler();
        for (var i = 0; i < 10; i++)
        {
            // Every load the history attempts fails, so it keeps a reason to retry.
            handler.Then(HttpStatusCode.InternalServerError);
        }
        await using var ctx = new TestHost(handler: handler);
        // Gives the client state a last entry, so the history has something to load.
        ctx.Controller.State.LastEntry = new ElnebexEntry { Index = 3 };
        ctx.RenderInLayout<ElnebexHistory>();
        await TestHost.WaitUntil(() => handler.Calls > 0);

        // After the components are disposed, the call count must stop growing. The 2.5 s pause
        // leaves time for any pending retry to fire.
        await ctx.DisposeComponentsAsync();
        var calls = handler.Calls;
        await Task.Delay(2500);

        Assert.Equal(calls, handler.Calls);
    }

    [Fact]
    public async Task PowerMode_PaidRun_ChargedOnlyWithBalance_HistoryShowsTheJobAndItsFiles()
    {
        await using var ctx = NewHost();
        var email = NewEmail();
        var account = ctx.LogIn(email, 0m);
        var page = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_flux" });
        // Power Mode is switched on through the UI; the page then fetches a quote, whose price the
        // switch shows.
        page.FindComponent<PowerSwitch>().Find("input").Change(true);
        await TestHost.WaitUntil(() => ctx.Controller.IsPowerMode());
        await TestHost.WaitUntil(() => ctx.Controller.State.Quote != null);
        page.WaitForAssertion(() => Assert.Contains("Price:", page.FindComponent<PowerSwitch>().Markup));

        await JobTests.TypePrompt(page, "a paid cat");
        await JobTests.ClickRun(ctx, page);
        // The account's only entry is the zero "open" one, so the paid run is refused.
        page.WaitForAssertion(() => Assert.Contains("Balance too low", page.Markup), Wait);

        // A credit of 1 is enough for the quoted price on the second try.
        _server.State.Credit(email, 1m);
        await JobTests.ClickRun(ctx, page);
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<ImageOutput>()), Wait);
        var job = account.Ledger[^1];
        // The run is charged as a ledger entry of type "job", leaving 1 minus the quote.
        Assert.Equal(("job", 1m - ctx.Controller.State.Quote), (job.Type, job.Balance));
        // The client's LastEntry must catch up with the job entry the server wrote.
        await TestHost.WaitUntil(() => ctx.Controller.State.LastEntry?.Index == job.Index);
        Assert.Equal(job.Balance, ctx.Controller.State.LastEntry.Balance);

        var cut = ctx.RenderInLayout<Account>();
        // The job is the newest row of the history, listed under its function id.
        cut.WaitForAssertion(() => Assert.Contains("text2image_flux", cut.Find("tbody tr").TextContent), Wait);
        cut.WaitForAssertion(() => Assert.StartsWith("data:image/webp;base64,", cut.Find(".thumb-container img").GetAttribute("src")), Wait);
        // The row's icon button opens the job drawer with its files, prompt and model.
        cut.Find("tbody tr .mud-icon-button").Click();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindComponents<ElnebexFileDisplay>().Count), Wait);
        var drawer = cut.FindComponent<JobDisplayDrawer>();
        Assert.Contains("a paid cat", drawer.Markup);
        Assert.Contains("flux_1_schnell", drawer.Markup);
        // The download name is the function id, then digits, then ".png".
        Assert.Matches(@"text2image_flux_\d+\.png", drawer.FindComponent<ImageOutput>().Instance.DownloadFilename);
    }

    [Fact]
    public async Task HistoryThumbnail_ShowsTheWebp_AndReleasesItsResponse()
    {
        // TrackedStream records whether the client disposed the response body.
        var body = new TrackedStream(new byte[] { 1, 2, 3 });
        await using var ctx = new TestHost(handler: new ScriptedHandler().Then(HttpStatusCode.OK, new StreamContent(body)));

        var cut = ctx.Render<JobThumbnail>(p => p.Add(t => t.Id, "file1"));

        // Bytes 01 02 03 encode in base64 as "AQID" (000000 010000 001000 000011), so the image
        // source carries exactly the body's bytes.
        cut.WaitForAssertion(() => Assert.Equal("data:image/webp;base64,AQID", cut.Find("img").GetAttribute("src")), Wait);
        Assert.True(body.Disposed);
    }

    [Fact]
    public async Task Logout_WhileTheLoginFetchRuns_TheOldBalanceStaysOut()
    {
        var release = new TaskCompletionSource();
        // The login fetch's reply, an entry with balance 5, is held back until release is set.
        var handler = new ScriptedHandler().ThenWait(release, HttpStatusCode.OK, JsonContent.Create(new ElnebexEntry { Index = 3, Balance = 5m }));
        await using var ctx = new TestHost(handler: handler);

        // Login and logout run in one dispatcher turn, so logout happens while the fetch is still
        // pending.
        await ctx.Renderer.Dispatcher.InvokeAsync(() =>
        {
            ctx.Controller.LoginWithKey("old-key");
            ctx.Controller.Logout();
        });
        release.SetResult();
        // Gives the released reply time to be handled. LastEntry must stay null, or the logged-out
        // client would show the old balance.
        await Task.Delay(300);

        Assert.Null(ctx.Controller.State.LastEntry);
    }

    [Fact]
    public async Task PaymentSuccess_TurnsPowerModeOn_AndShowsTheTutorial_DebugOpensTheDialog()
    {
        await using var ctx = NewHost();

        // Merely rendering the confirmation page turns Power Mode on.
        var cut = ctx.RenderInLayout<PaymentConfirm>();
        Assert.True(ctx.Controller.IsPowerMode());
        Assert.Contains("1. Turn on Power Mode", cut.FindComponent<TutorialCarousel>().Markup);

        var debug = ctx.RenderInLayout<Test>();
        debug.FindAll("button").First(b => b.TextContent.Contains("Open Payment Confirmation")).Click();
        debug.WaitForAssertion(() => Assert.Contains("Payment successful", debug.FindComponent<PaymentSuccessDialog>().Markup));
    }

    [Fact]
    public void ExtractEntryFromHeaders_ReadsIndexAndBalance_NullWithoutThem()
    {
        var headers = new HttpResponseMessage().Headers;
        // With neither header present, the result is null.
        Assert.Null(ElnebexClientController.ExtractEntryFromHeaders(headers));

        // "12" and "3.5" parse to 12L and 3.5m.
        headers.Add("x-tx-index", "12");
        headers.Add("x-tx-balance", "3.5");
        var entry = ElnebexClientController.ExtractEntryFromHeaders(headers);

        Assert.Equal((12L, 3.5m), (entry.Index, entry.Balance));
    }

    [Fact]
    public void Pricing_CountsImagesResolutionAndLoras()
    {
        var flux = App.GetFunction("text2image_flux");
        var input = new ElnebexValueMap
        {
            ["count"] = ElnebexValue.Integer(2),
            ["width"] = ElnebexValue.Integer(1000),
            ["height"] = ElnebexValue.Integer(500),
            ["lora1"] = ElnebexValue.String("a"),
            ["lora2"] = ElnebexValue.String(" "),
        };

        var price = flux.Pricing.GetPrice(input, flux.Metadata);

        // Base and size are charged per image (× 2); the LoRA is charged once. The sum is rounded
        // to 4 decimals.
        Assert.Equal(Math.Round(2 * (flux.Pricing.Base + flux.Pricing.PerMegapixel * 0.5m) + flux.Pricing.PerLora, 4), price);
    }
}
