/*
 * Tests the LoRA dialog opened from InLora on function pages. It checks how many slots the dialog
 * offers and which are locked outside power mode, how a typed hash loads model info, and how
 * chosen LoRAs reach the job input and the price quote. Tests that need real jobs use the shared
 * StandIn fixture. The others use a ScriptedHandler that answers HTTP calls in a scripted order
 * and records the form fields sent. SetHash and ClickOk work through the dialog's markup, so they
 * depend on its field order: each slot has a hash text field followed by a strength text field.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Bunit;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Client.Shared.Dialogs;
using Elnebex.Web.Client.Shared.Inputs;

namespace Elnebex.Tests;

/// <summary>LoRA setup on the text-to-image pages.</summary>
public class LoraTests : IClassFixture<StandIn>
{
    /// <summary>
    /// Both are 64 hex characters, the length of a SHA256 hex digest. The tests expect the fixture
    /// to resolve KnownHash to model info and OtherHash to pass validation.
    /// </summary>
    private const string KnownHash = "2b2fa1dd0d4b9a9d7b0a9a0cc2b57b0c3e1c1a8f8f0bd2b9e0c3c7e2f1a6b5d4";
    private const string OtherHash = "6ce0161689b3853acaa03779ec93eafe75a02f4ced659bee03f50797806fa2fa";
    private readonly StandIn _server;

    public LoraTests(StandIn server)
    {
        _server = server;
    }

    private static IRenderedComponent<LoraSelectionDialog> OpenDialog(IRenderedComponent<MainLayout> cut)
    {
        cut.FindComponent<InLora>().Find("button").Click();
        cut.WaitForAssertion(() => cut.FindComponent<LoraSelectionDialog>());
        return cut.FindComponent<LoraSelectionDialog>();
    }

    /// <summary>Types a hash; the field takes it after its debounce.</summary>
    private static void SetHash(IRenderedComponent<LoraSelectionDialog> dialog, int slot, string hash)
    {
        // Index slot * 2 reaches the slot's hash field. The strength field follows it, so slot 1's
        // strength is at index 3.
        dialog.FindAll("input[type=text]")[slot * 2].Input(hash);
        // Waits until the dialog's Data for the slot holds the hash, which happens only after the
        // debounce.
        dialog.WaitForAssertion(() => Assert.Equal(hash, dialog.Instance.Data[slot].LoraId));
    }

    private static void ClickOk(IRenderedComponent<MainLayout> cut) =>
        cut.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == "Ok").Click();

    [Fact]
    public async Task Dialog_OneCardPerLora_OnlyTheFirstUsableInFreeMode()
    {
        await using var ctx = new TestHost(_server);
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_sdxl" });

        var dialog = OpenDialog(cut);

        Assert.Equal(3, dialog.FindAll(".mud-card").Count);
        Assert.Contains("Base Model: SDXL 1.0\" and \"Size < 228 MB", string.Concat(dialog.Nodes.Select(n => n.TextContent)));
        // In free mode the dialog shows three cards; the two after the first carry a locking
        // overlay and the first carries none.
        Assert.Equal(2, dialog.FindAll(".mud-card .mud-overlay").Count);
        Assert.Empty(dialog.FindAll(".mud-card")[0].QuerySelectorAll(".mud-overlay"));
        Assert.Contains("Available in Power Mode", dialog.FindAll(".mud-card")[1].TextContent);
    }

    [Fact]
    public async Task PastedHash_ShowsTheLora_MalformedShowsNothing_OkKeepsTheChoice()
    {
        await using var ctx = new TestHost(_server);
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_flux" });
        var dialog = OpenDialog(cut);

        // A 63-character prefix is not a full hash, so no model info appears; the full hash then
        // shows the model name and its sample image.
        SetHash(dialog, 0, KnownHash[..63]);
        Assert.DoesNotContain("Retro Poster", dialog.Markup);
        SetHash(dialog, 0, KnownHash);
        dialog.WaitForAssertion(() => Assert.Contains("Retro Poster v2", dialog.Markup), TimeSpan.FromSeconds(5));
        Assert.Contains("/static/samples/lora/retro_poster.png", dialog.FindComponent<ModelInfoViewer>().Markup);
        ClickOk(cut);

        cut.WaitForAssertion(() => Assert.Empty(cut.FindComponents<LoraSelectionDialog>()));
        Assert.Contains(KnownHash, cut.FindComponent<InLora>().Markup);
    }

    [Fact]
    public async Task HashChangedWhileTheFirstLoads_ShowsOnlyTheLatestLora()
    {
        // Builds a JSON body whose model name and version "v1" the viewer shows as "name v1".
        static HttpContent Info(string name) =>
            JsonContent.Create(new { info = new { civitai = new { data = new { name = "v1", model = new { name } } } } });
        var release = new TaskCompletionSource();
        // The first reply is held until release; the second is answered at once.
        var handler = new ScriptedHandler().ThenWait(release, HttpStatusCode.OK, Info("Old Lora")).Then(HttpStatusCode.OK, Info("New Lora"));
        await using var ctx = new TestHost(handler: handler);
        var cut = ctx.Render<ModelInfoViewer>(p => p.Add(v => v.IdSha256, OtherHash));

        // Changes the hash while the first request is still pending, then releases the old reply
        // and waits 300 ms to confirm that the late reply does not overwrite the newer model.
        cut.Render(p => p.Add(v => v.IdSha256, KnownHash));
        cut.WaitForAssertion(() => Assert.Contains("New Lora v1", cut.Markup));
        release.SetResult();
        await Task.Delay(300);

        Assert.Contains("New Lora v1", cut.Markup);
    }

    [Fact]
    public async Task Run_SendsEachLoraUnderTheFunctionsInputs_AndTheQuoteCountsThem()
    {
        await using var ctx = new TestHost(_server);
        var account = ctx.LogIn("lora@example.com", 5m);
        ctx.Controller.UpdatePowerMode(true);
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_flux" });
        var pricing = App.GetFunction("text2image_flux").Pricing;
        // Count 1 times the base price plus the per-megapixel price for 1024×1024, which is
        // 1.048576 MP. The comparison rounds to 4 decimals.
        var quoteWithout = 1 * (pricing.Base + pricing.PerMegapixel * 1024 * 1024 / 1_000_000m);
        await TestHost.WaitUntil(() => ctx.Controller.State.Quote == Math.Round(quoteWithout, 4));

        var dialog = OpenDialog(cut);
        SetHash(dialog, 0, KnownHash);
        SetHash(dialog, 1, OtherHash);
        dialog.FindAll("input[type=text]")[3].Input("0.5");
        dialog.WaitForAssertion(() => Assert.Equal(0.5m, dialog.Instance.Data[1].LoraStrength));
        ClickOk(cut);
        var perLora = pricing.PerLora;
        // Two filled slots add 2 × PerLora to the quote.
        await TestHost.WaitUntil(() => ctx.Controller.State.Quote == Math.Round(quoteWithout + 2 * perLora, 4));
        await JobTests.TypePrompt(cut, "retro poster");
        await JobTests.ClickRun(ctx, cut);

        cut.WaitForAssertion(() => Assert.Equal("job", account.Ledger[^1].Type), TimeSpan.FromSeconds(10));
        var sent = JsonSerializer.Deserialize<ElnebexValueMap>(_server.State.Files[account.Ledger[^1].GetMeta("file.input")].Data);
        // The first slot keeps its default strength of 1.0 and the second sends the 0.5 typed
        // above. The ledger charge is the negative of the rounded quote.
        Assert.Equal((KnownHash, 1.0), (sent.GetAsString("lora1"), sent["lora1_strength"].AsNumber()));
        Assert.Equal((OtherHash, 0.5), (sent.GetAsString("lora2"), sent["lora2_strength"].AsNumber()));
        Assert.Equal(-Math.Round(quoteWithout + 2 * perLora, 4), account.Ledger[^1].Amount);
    }

    [Fact]
    public async Task Run_HashNotSha256_ShowsTheFieldError()
    {
        await using var ctx = new TestHost(_server);
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_flux" });
        var dialog = OpenDialog(cut);
        // The dialog accepts any text; the malformed hash is refused only when the job is run,
        // with the humanized constraint error.
        SetHash(dialog, 0, "not-a-hash");
        ClickOk(cut);

        await JobTests.ClickRun(ctx, cut);

        cut.WaitForAssertion(() => Assert.Contains("lora1: not a valid SHA256 hash", cut.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task FreeMode_SendsOnlyTheFirstSlot_AndBlankSlotsAreSkipped()
    {
        // Two scripted image replies, one for each run.
        var handler = new ScriptedHandler().ThenImage().ThenImage();
        await using var ctx = new TestHost(handler: handler);
        // The first run happens in power mode: the whitespace-only slot 0 is skipped, and the
        // other slots keep their own numbers, giving lora2 and lora3.
        ctx.Controller.UpdatePowerMode(true);
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_sdxl" });
        var dialog = OpenDialog(cut);
        SetHash(dialog, 0, "  ");
        SetHash(dialog, 1, "bbb");
        SetHash(dialog, 2, "ccc");
        ClickOk(cut);

        await JobTests.ClickRun(ctx, cut);
        cut.WaitForAssertion(() => Assert.Single(handler.Forms), TimeSpan.FromSeconds(5));
        // The second run is in free mode, where only the first slot is sent. That slot is blank,
        // so no lora field appears at all.
        await cut.InvokeAsync(() => ctx.Controller.UpdatePowerMode(false));
        await JobTests.ClickRun(ctx, cut);
        cut.WaitForAssertion(() => Assert.Equal(2, handler.Forms.Count), TimeSpan.FromSeconds(5));

        Assert.Equal(new[] { "lora2", "lora3" }, handler.Forms[0].Keys.Where(k => k.StartsWith("lora") && !k.EndsWith("strength")));
        Assert.DoesNotContain(handler.Forms[1].Keys, k => k.StartsWith("lora"));
    }
}
