extern alias stubs;
using Blazored.LocalStorage;
using Bunit;
using Elnebex.Web.Client;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using StubState = stubs::Elnebex.Stubs.StubState;
using StubAccount = stubs::Elnebex.Stubs.StubAccount;

namespace Elnebex.Tests;

/// <summary>The stand-in server, hosted in-process.</summary>
public class StandIn : WebApplicationFactory<stubs::Program>
{
    public StubState State => Services.GetRequiredService<StubState>();
}

/// <summary>The stand-in on a loopback port, for the pages that make their own HttpClient.</summary>
public class LiveStandIn : StandIn
{
    public LiveStandIn()
    {
        // Port 0 lets the OS pick a free port. The address is known only after StartServer binds
        // it.
        UseKestrel(0);
        StartServer();
        Address = Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>().Features
            .Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>()!.Addresses.First();
    }

    public string Address { get; }

    /// <summary>Points the client's settings at this server.</summary>
    public void UseAsApi()
    {
        // Writes the shared default settings, which the TestHost constructor resets to localhost.
        // Call this after constructing the TestHost.
        ElnebexWebClientConf.Default.ApiUrl = Address;
        ElnebexWebClientConf.Default.StaticUrl = Address + "/static";
    }
}

/// <summary>A bUnit context with the services Program registers, its HttpClient sent to the stand-in.</summary>
public class TestHost : BunitContext
{
    /// <summary>Waits without a timeout of their own also hold on a cold start or a loaded machine.</summary>
    static TestHost()
    {
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
    }

    public StandIn Server { get; }

    public TestHost(StandIn server = null, HttpMessageHandler handler = null)
    {
        Server = server;
        // In loose mode, JS calls without setup return defaults instead of failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddBlazoredLocalStorage();
        // A given server takes precedence over a handler. With neither, an empty script is used,
        // so any request throws.
        var http = server?.CreateClient() ?? new HttpClient(handler ?? new ScriptedHandler());
        ElnebexWebClientConf.Default.ApiUrl = "http://localhost";
        ElnebexWebClientConf.Default.StaticUrl = "http://localhost/static";
        Services.AddSingleton(http);
        Services.AddSingleton(new ElnebexClientInfo { IsClientSide = true });
        Services.AddScoped<ElnebexClientController>();
        Services.AddScoped<TurnstileService>();
    }

    /// <summary>A logged-in account of the stand-in with the given balance.</summary>
    public StubAccount LogIn(string email, decimal balance)
    {
        // Needs a host built with a StandIn, since Server is null otherwise.
        var account = Server.State.GetOrCreateAccount(email);
        // Only a positive balance is credited.
        if (balance > 0)
        {
            Server.State.Credit(email, balance);
        }
        var key = Server.State.CreateKey(account);
        // Runs on the renderer's dispatcher and blocks, because this method is synchronous. It
        // then waits until the login has loaded an entry.
        Renderer.Dispatcher.InvokeAsync(() => Controller.LoginWithKey(key)).Wait();
        WaitUntil(() => Controller.State.LastEntry != null).Wait();
        return account;
    }

    /// <summary>Polls a condition that changes outside of rendering (timers, the stand-in).</summary>
    public static async Task WaitUntil(Func<bool> condition, int seconds = 10)
    {
        // The limit is seconds × 20 polls of 50 ms each. The final assert re-checks, so a timeout
        // fails with the condition still false.
        for (var i = 0; i < seconds * 20 && !condition(); i++)
        {
            await Task.Delay(50);
        }
        Assert.True(condition());
    }

    public ElnebexClientController Controller => Services.GetRequiredService<ElnebexClientController>();

    /// <summary>Renders a page the way MainLayout hosts it: with the popover, dialog and snackbar providers.</summary>
    public IRenderedComponent<MainLayout> RenderInLayout<T>(Dictionary<string, object> parameters = null)
        where T : Microsoft.AspNetCore.Components.IComponent
    {
        return Render<MainLayout>(p => p.Add(l => l.Body, b =>
        {
            b.OpenComponent<T>(0);
            foreach (var (k, v) in parameters ?? new())
            {
                b.AddAttribute(1, k, v);
            }
            b.CloseComponent();
        }));
    }
}
