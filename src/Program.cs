/*
 * Starts the WebAssembly client. It mounts App and HeadOutlet, overrides the shared configuration
 * defaults from app settings, registers services, then runs the host.
 */
using Blazored.LocalStorage;
using Elnebex.Web.Client;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

var conf = ElnebexWebClientConf.Default;
// Each missing key keeps the existing default. The shared Default object is changed in place, so
// later readers of ElnebexWebClientConf.Default see these values.
conf.ApiUrl = builder.Configuration["ApiUrl"] ?? conf.ApiUrl;
conf.StaticUrl = builder.Configuration["StaticUrl"] ?? conf.StaticUrl;
conf.TurnstileSiteKey = builder.Configuration["TurnstileSiteKey"] ?? conf.TurnstileSiteKey;

builder.Services.AddMudServices();
builder.Services.AddBlazoredLocalStorage();
// This HttpClient points at the site's own base address, not at the API URL.
builder.Services.AddScoped(_ => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddSingleton(new ElnebexClientInfo { IsClientSide = true });
builder.Services.AddScoped<ElnebexClientController>();
builder.Services.AddScoped<TurnstileService>();

await builder.Build().RunAsync();
