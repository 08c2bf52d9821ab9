// Stand-in for the Elnebex image service's API and static file servers, for local runs and tests.
// It validates and prices jobs with Elnebex.Lib's catalogue, renders stand-in images (Renderer.cs),
// keeps accounts in memory (StubState.cs), and serves the static data files of data/.
using System.Globalization;
using System.Text.Json;
using Elnebex.Lib;
using Elnebex.Lib.Objects;
using Elnebex.Lib.Objects.Api;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Lib.Objects.Functions.Constraints;
using Elnebex.Stubs;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCors();
builder.Services.AddSingleton<StubState>();
var app = builder.Build();
app.UseCors(cors => cors.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()
    .WithExposedHeaders("x-filename", "x-tx-index", "x-tx-balance"));

var catalog = ElnebexCatalog.InstantiateBuiltinCatalog();
var state = app.Services.GetRequiredService<StubState>();
var dataDir = Path.Combine(AppContext.BaseDirectory, "data");
var clientUrl = app.Configuration["ClientUrl"] ?? "http://127.0.0.1:5000";
const string KeyHeader = "x-elnebex-key";

StubAccount? Caller(HttpRequest request) => state.FindByKey(request.Headers[KeyHeader].FirstOrDefault());

// ---- Jobs ----

async Task<IResult> RunFunction(string functionId, bool paid, HttpContext http)
{
    if (!catalog.Functions.TryGetValue(functionId, out var function) || !http.Request.HasFormContentType)
    {
        return Results.NotFound();
    }
    var account = Caller(http.Request);
    if (paid && account == null)
    {
        return Results.Unauthorized();
    }

    var form = await http.Request.ReadFormAsync();
    var input = new ElnebexValueMap();
    var errors = new Dictionary<string, string[]>();
    foreach (var def in function.Inputs)
    {
        if (def.Type == ElnebexType.Image)
        {
            if (form.Files[def.Id] is { } file)
            {
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                input[def.Id] = ElnebexValue.Image(new StubImage(ms.ToArray()));
            }
        }
        else if (form.TryGetValue(def.Id, out var text) && ParseValue(def.Type, text.ToString()) is { } value)
        {
            input[def.Id] = value;
        }
        else if (form.ContainsKey(def.Id))
        {
            errors[def.Id] = new[] { nameof(ConstraintError.InvalidType) };
        }
    }
    foreach (var (key, value) in function.Validate(input, !paid))
    {
        errors.TryAdd(key, value);
    }
    if (errors.Count > 0)
    {
        return Results.Json(new LightValidationProblemDetails
        {
            Title = "One or more validation errors occurred.", Status = 400, Errors = errors,
        }, statusCode: 400);
    }

    var price = function.Pricing.GetPrice(input, function.Metadata) ?? 0m;
    if (paid && account!.Balance < price)
    {
        return Results.StatusCode(402);
    }

    var seed = input.GetAsInteger("seed") ?? Random.Shared.NextInt64(0, uint.MaxValue);
    var (width, height) = OutputSize(input);
    var inputJson = JsonSerializer.Serialize(ToStorable(input));
    var png = Renderer.Png(width, height, $"{functionId}|{seed}|{inputJson}");
    var filename = $"{functionId}_{seed}.png";

    if (paid)
    {
        var entry = state.AddEntry(account!, "job", -price, new()
        {
            ["job.function"] = functionId,
            ["file.input"] = state.StoreFile("application/vnd+elnebex.vmap+json", System.Text.Encoding.UTF8.GetBytes(inputJson), "input.json"),
            ["file.output"] = state.StoreFile("image/png", png, filename),
        });
        http.Response.Headers["x-tx-index"] = entry.Index.ToString(CultureInfo.InvariantCulture);
        http.Response.Headers["x-tx-balance"] = entry.Balance.ToString(CultureInfo.InvariantCulture);
    }
    http.Response.Headers["x-filename"] = filename;
    return Results.File(png, "image/png");
}

static ElnebexValue? ParseValue(ElnebexType type, string text) => type switch
{
    ElnebexType.Integer or ElnebexType.Seed => long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)
        ? new ElnebexValue { Type = type, Value = l } : null,
    ElnebexType.Float => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? ElnebexValue.Float(d) : null,
    ElnebexType.Bool => bool.TryParse(text, out var b) ? ElnebexValue.Bool(b) : null,
    _ => new ElnebexValue { Type = type, Value = text },
};

// Text functions draw at the requested size; image functions at the uploaded image's, times the upscale factor
static (int, int) OutputSize(ElnebexValueMap input)
{
    if (input.TryGetValue("image", out var image) && image.Value is StubImage img)
    {
        var factor = (int)(input.GetAsInteger("upscale_factor") ?? 1);
        return (img.Width * factor, img.Height * factor);
    }
    return ((int)(input.GetAsInteger("width") ?? 512), (int)(input.GetAsInteger("height") ?? 512));
}

// Images are kept as base64, as the client displays them
static ElnebexValueMap ToStorable(ElnebexValueMap input)
{
    var copy = input.CopyShallow();
    foreach (var (key, value) in input)
    {
        if (value.Value is StubImage img)
        {
            copy[key] = new ElnebexValue { Type = ElnebexType.Image, Value = Convert.ToBase64String(img.Data) };
        }
    }
    return copy;
}

app.MapPost("/free/{functionId}", (string functionId, HttpContext http) => RunFunction(functionId, false, http));
app.MapPost("/{functionId}", (string functionId, HttpContext http) => RunFunction(functionId, true, http));

// ---- Login links and accounts ----

app.MapPost("/auth/link", (MagicAuthRequest request) =>
{
    var (status, token) = state.RequestLink(request.Email, request.ClientTokenHash, request.TurnstileToken);
    if (token != null)
    {
        // Stands in for the e-mail
        Console.WriteLine($"Login link for {request.Email}: {clientUrl}/login?token={token}");
    }
    return new AuthResponse(status);
});

app.MapPost("/auth/redeem", (AuthRedeem request) =>
    state.Redeem(request.Token, request.LocalSecret) is { } key ? Results.Ok(new AuthRedeemResult(key)) : Results.BadRequest());

app.MapGet("/account/user", (HttpRequest request) =>
    Caller(request) is { } a ? Results.Ok(new UserInfo(a.Id, a.Email)) : Results.Unauthorized());

app.MapPost("/account/key", (HttpRequest request, CreateKeyRequest body) =>
{
    if (Caller(request) is not { } account) return Results.Unauthorized();
    return StubState.IsCaptchaToken(body.CaptchaToken) ? Results.Ok(new CreateKeyResult(state.CreateKey(account))) : Results.BadRequest();
});

app.MapGet("/account/tx/last", (HttpRequest request) =>
    Caller(request) is { } a ? Results.Ok(a.Ledger[^1]) : Results.Unauthorized());

app.MapPost("/account/tx", (HttpRequest request, TxFilter filter) =>
{
    if (Caller(request) is not { } account) return Results.Unauthorized();
    IEnumerable<Elnebex.Lib.Objects.Records.ElnebexEntry> entries = account.Ledger
        .Where(e => (filter.FromIndex == null || e.Index >= filter.FromIndex) && (filter.ToIndex == null || e.Index <= filter.ToIndex))
        .Where(e => (filter.FromTime == null || e.Time >= filter.FromTime) && (filter.ToTime == null || e.Time <= filter.ToTime))
        .Where(e => filter.Type == null || e.Type == filter.Type);
    entries = filter.Descending ? entries.OrderByDescending(e => e.Index) : entries.OrderBy(e => e.Index);
    return Results.Ok(entries.Take(filter.Count).ToArray());
});

// Billing stand-in: the checkout takes no payment and always comes back unpaid
app.MapPost("/account/deposit", (HttpRequest request, DepositRequest body) =>
    Caller(request) == null ? Results.Unauthorized()
        : Results.Ok(new DepositResult($"{request.Scheme}://{request.Host}/billing/checkout?amount={body.Amount.ToString(CultureInfo.InvariantCulture)}")));

app.MapGet("/billing/checkout", (decimal amount) => Results.Content(
    $"<html><body style=\"font-family:sans-serif\"><h2>Payment stand-in</h2><p>No payment is taken here: the deposit of ${amount} stays unpaid.</p>" +
    $"<p><a id=\"back\" href=\"{clientUrl}/account\">Back to Elnebex</a></p></body></html>", "text/html"));

app.MapGet("/invoice/{userId}/{txId}.pdf", (string userId, string txId) =>
    Results.Text($"Invoice (stand-in) for entry {txId} of account {userId}.", "text/plain"));

// ---- Stored files of paid jobs ----

app.MapGet("/web/file/thumbnail/", (HttpRequest request, string id) =>
    Caller(request) != null && state.Files.TryGetValue(id, out var f) ? Results.File(f.Data, f.ContentType) : Results.NotFound());

app.MapGet("/web/file/", (HttpRequest request, string path, int offset, HttpResponse response) =>
{
    if (Caller(request) == null || offset != 0 || !state.Files.TryGetValue(path, out var f)) return Results.NotFound();
    response.Headers["x-filename"] = f.Filename;
    return Results.File(f.Data, f.ContentType);
});

// ---- Contest, probes, LoRA analysis, static files ----

app.MapGet("/contest/results", () =>
    state.Votes.Values.SelectMany(v => v.Keys).GroupBy(k => k).ToDictionary(g => g.Key, g => (long)g.Count()));

app.MapPost("/contest/vote", (JsonElement body) =>
{
    var item = body.GetProperty("contest_id").GetString() ?? "";
    var email = body.GetProperty("email").GetString() ?? "";
    if (!StubState.IsCaptchaToken(body.GetProperty("turnstile_token").GetString())) return Results.BadRequest();
    var votes = state.Votes.GetOrAdd(email, _ => new());
    if (!votes.IsEmpty) return Results.Conflict();
    votes[item] = true;
    return Results.Ok();
});

app.MapPost("/probe", (JsonElement body) =>
{
    state.Probes.Enqueue(body.GetRawText());
    Console.WriteLine($"Probe: {body.GetRawText()}");
    return Results.Ok();
});

app.MapGet("/models/{sha256}", (string sha256) =>
{
    var known = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "loras.json"))).RootElement;
    return known.TryGetProperty(sha256.ToLowerInvariant(), out var info) ? Results.Json(info) : Results.NotFound();
});

// The static host: data files as they are; a missing sample image is rendered from its path
app.MapGet("/static/{**path}", (string path) =>
{
    var file = Path.GetFullPath(Path.Combine(dataDir, "static", path));
    if (file.StartsWith(Path.Combine(dataDir, "static")) && File.Exists(file))
    {
        return Results.File(file, path.EndsWith(".json") ? "application/json" : path.EndsWith(".csv") ? "text/csv" : "application/octet-stream");
    }
    return path.EndsWith(".webp") || path.EndsWith(".png") ? Results.File(Renderer.Png(256, 256, path), "image/png") : Results.NotFound();
});

app.Run();

public partial class Program;
