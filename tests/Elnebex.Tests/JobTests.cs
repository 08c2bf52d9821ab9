/*
 * Tests function pages rendered with bUnit inside MainLayout against the StandIn fixture shared by
 * the class. Each test opens a page, fills its inputs through the rendered markup, clicks Run and
 * waits for JobInstance children to show an ImageOutput. TypePrompt and ClickRun are public and
 * static, so LayoutTests and LoraTests reuse the same sequence. Some checks go past the UI into
 * the fixture's state, the account ledger and the stored input files, to confirm what was actually
 * sent. Image sizes are read back from the data URI bytes with the stubs Renderer.
 */
extern alias stubs;
using System.Net;
using System.Text.Json;
using Bunit;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client.Pages;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Client.Shared.Inputs;
using Elnebex.Web.Client.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Renderer = stubs::Elnebex.Stubs.Renderer;

namespace Elnebex.Tests;

/// <summary>Jobs run from the function pages against the stand-in.</summary>
public class JobTests : IClassFixture<StandIn>
{
    /// <summary>
    /// Fifteen seconds, used wherever a job has to finish a full round trip through the fixture
    /// before an assertion can pass.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
    private readonly StandIn _server;

    public JobTests(StandIn server)
    {
        _server = server;
    }

    /// <summary>
    /// Renders FunctionPage inside the layout with FunctionId as its parameter, so callers search
    /// the returned layout for the page's components.
    /// </summary>
    private static IRenderedComponent<MainLayout> OpenFunction(TestHost ctx, string functionId) =>
        ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = functionId });

    public static Task TypePrompt(IRenderedComponent<MainLayout> cut, string prompt)
    {
        // First throws if the page has no InText whose UiInput id is "prompt".
        var text = cut.FindComponents<InText>().First(t => t.Instance.UiInput.Id == "prompt");
        text.Find("textarea").Input(prompt);
        // Waits until the component's Prompt property holds the typed text, so a Run that follows
        // reads the new value; the method does its work synchronously and returns a completed
        // task.
        cut.WaitForAssertion(() => Assert.Equal(prompt, text.Instance.Prompt));
        return Task.CompletedTask;
    }

    /// <summary>Clicks Run once it is enabled: after its cool-down, a state change renders it again.</summary>
    public static async Task ClickRun(TestHost ctx, IRenderedComponent<MainLayout> cut)
    {
        // A lambda rather than a stored element, so each check looks up the button in the latest
        // render instead of a node left over from an earlier one.
        var button = () => cut.FindComponents<DrawButton>()[0].Find("button");
        // Polls at most 100 times, 200 ms apart, which is about 20 seconds. The click happens even
        // if the button is still disabled, and the caller's own assertions judge the outcome.
        for (var i = 0; i < 100 && button().HasAttribute("disabled"); i++)
        {
            await Task.Delay(200);
            // Invoked through the component's dispatcher, which Blazor requires for anything that
            // triggers rendering.
            await cut.InvokeAsync(ctx.Controller.StateChanged);
        }
        button().Click();
    }

    private static IRenderedComponent<ImageOutput> WaitForOutput(IRenderedComponent<MainLayout> cut, int index = 0)
    {
        // The index follows the order in which FindComponents returns the JobInstance components,
        // so index 1 is the second job of a batch.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindComponents<JobInstance>()[index].FindComponents<ImageOutput>()), Wait);
        return cut.FindComponents<JobInstance>()[index].FindComponent<ImageOutput>();
    }

    /// <summary>
    /// Drops everything up to and including the first comma, the data URI header, and
    /// base64-decodes the rest; for example "data:image/png;base64,AQID" yields the bytes 1, 2, 3.
    /// Renderer.ReadSize then returns the width and height.
    /// </summary>
    private static (int, int) SizeOf(string dataUri) =>
        Renderer.ReadSize(Convert.FromBase64String(dataUri[(dataUri.IndexOf(',') + 1)..]));

    [Fact]
    public async Task Flux_Run_ShowsTheImage_DownloadableUnderItsFilename()
    {
        await using var ctx = new TestHost(_server);
        var cut = OpenFunction(ctx, "text2image_flux");

        await TypePrompt(cut, "a red fox in the snow");
        await ClickRun(ctx, cut);

        var output = WaitForOutput(cut);
        Assert.StartsWith("data:image/png;base64,", output.Instance.Image);
        Assert.Equal((1024, 1024), SizeOf(output.Instance.Image));
        // The filename is the function id, an underscore, one or more digits and ".png", and the
        // same name must appear as the link's download attribute.
        Assert.Matches(@"^text2image_flux_\d+\.png$", output.Instance.DownloadFilename);
        Assert.Contains($"download=\"{output.Instance.DownloadFilename}\"", output.Markup);
    }

    [Fact]
    public async Task Flux_SeedAndCount_OneImagePerCountWithConsecutiveSeeds()
    {
        await using var ctx = new TestHost(_server);
        var cut = OpenFunction(ctx, "text2image_flux");

        await TypePrompt(cut, "two cats");
        // Sets the count slider to 2 through its range input, while the seed is set through a
        // change event rather than an input event.
        cut.FindComponents<InSlider<long>>().First(s => s.Instance.UiInput.Id == "count").Find("input[type=range]").Input("2");
        cut.FindComponent<InSeed>().Find("input").Change("7");
        await ClickRun(ctx, cut);

        WaitForOutput(cut, 0);
        WaitForOutput(cut, 1);
        // Reads each job's seed caption. The list is sorted before comparing, so the jobs' order
        // on the page does not matter; with seed 7 and count 2 the second image gets seed 8.
        var seeds = cut.FindComponents<JobInstance>().Select(j => j.Find("h6, .mud-typography-subtitle2").TextContent).ToList();
        Assert.Equal(new[] { "Seed: 7", "Seed: 8" }, seeds.OrderBy(s => s));
    }

    [Fact]
    public async Task Architecture_SwitchToXlLightningAndXl_ChangesTheFormAndRuns()
    {
        await using var ctx = new TestHost(_server);
        // Renders the Text2ImageXL page itself. The loop picks each architecture in its first
        // MudSelect and checks that the nested FunctionPage follows, that the model select's
        // default changes with it, and that a run still completes.
        var cut = ctx.RenderInLayout<Text2ImageXL>();

        foreach (var (functionId, model) in new[] { ("text2image_sdxl_lightning", "juggernautxl_lightning_1024px"), ("text2image_sdxl", "juggernautxl_1024px") })
        {
            var select = cut.FindComponents<MudSelect<string>>().First();
            // Raising ValueChanged directly stands for the user's choice without opening the
            // dropdown's popover.
            await cut.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(functionId));

            cut.WaitForAssertion(() => Assert.Equal(functionId, cut.FindComponent<FunctionPage>().Instance.FunctionId));
            Assert.Equal(model, cut.FindComponents<InSelect>().First(s => s.Instance.UiInput.Id == "model").Instance.UiInput.Default);
            await TypePrompt(cut, "a lighthouse");
            await ClickRun(ctx, cut);
            WaitForOutput(cut);
        }
    }

    [Fact]
    public async Task Sd1RawSize_DisabledInFree_EditableAndClampedInPowerMode_TypedValuesSent()
    {
        await using var ctx = new TestHost(_server);
        // Logs in with a balance of 5; the returned account gives access to its ledger afterwards.
        var account = ctx.LogIn("raw@example.com", 5m);
        var cut = OpenFunction(ctx, "text2image");
        // All inputs of InAspectRatio except the range slider, which are the raw width and height
        // fields.
        var raw = () => cut.FindComponent<InAspectRatio>().FindAll("input:not([type=range])");

        Assert.All(raw(), i => Assert.True(i.HasAttribute("disabled")));
        await cut.InvokeAsync(() => ctx.Controller.UpdatePowerMode(true));
        cut.WaitForAssertion(() => Assert.All(raw(), i => Assert.False(i.HasAttribute("disabled"))));

        // A width of 2000 has to arrive as 1024 (checked below), so the value is clamped; the
        // height of 640 is inside the range and passes unchanged.
        raw()[0].Change("2000");
        raw()[1].Change("640");
        await TypePrompt(cut, "castle");
        await ClickRun(ctx, cut);
        WaitForOutput(cut);

        // The last ledger entry is this run's job. Its "file.input" meta names the stored file in
        // the fixture's state, and that file holds the JSON-serialized value map that was sent.
        var job = account.Ledger[^1];
        var sent = JsonSerializer.Deserialize<ElnebexValueMap>(_server.State.Files[job.GetMeta("file.input")].Data);
        Assert.Equal((1024L, 640L), (sent.GetAsInteger("width"), sent.GetAsInteger("height")));
        Assert.Equal("text2image", job.GetMeta("job.function"));
    }

    [Fact]
    public async Task ImageFunction_UploadedImage_IsSentAndTheOutputFollowsIt()
    {
        await using var ctx = new TestHost(_server);
        var png = Renderer.Png(100, 80, "upload");
        var image = new ElnebexBrowserImage
        {
            Base64 = "data:image/png;base64," + Convert.ToBase64String(png), Width = 100, Height = 80,
        };
        // An upscale factor of 2 on a 100×80 upload, so the output is expected at 200×160.
        var input = new ElnebexValueMap { ["image"] = ElnebexValue.Image(image), ["upscale_factor"] = ElnebexValue.Integer(2) };
        // Builds batch entry 0 of an unpaid upscale job and renders JobInstance directly with no
        // page around it; the request starts on render.
        var job = JobInstance.JobInstanceModel.FromJobBatchCount(new JobInstance.JobToSubmit("upscale", input, false, Guid.NewGuid()), 0);

        var cut = ctx.Render<JobInstance>(p => p.Add(j => j.Job, job));

        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindComponents<ImageOutput>()), Wait);
        Assert.Equal((200, 160), SizeOf(cut.FindComponent<ImageOutput>().Instance.Image));
    }

    [Fact]
    public async Task ImageFunction_RunWithoutImage_NamesTheMissingImage()
    {
        await using var ctx = new TestHost(_server);
        var cut = OpenFunction(ctx, "upscale");

        await ClickRun(ctx, cut);

        // Validation fails on the client: the error list names the image, and no JobInstance is
        // created, so no request goes out.
        cut.WaitForAssertion(() => Assert.Contains("Some parameters have errors", cut.Markup));
        Assert.Contains("- Image: missing image", cut.Markup);
        Assert.Empty(cut.FindComponents<JobInstance>());
    }

    /// <summary>
    /// A minimal IBrowserFile that returns the same stream whatever maxAllowedSize is, so the test
    /// can check whether the reader disposes it.
    /// </summary>
    private class StreamFile(Stream stream) : Microsoft.AspNetCore.Components.Forms.IBrowserFile
    {
        public string Name => "image.png";
        public DateTimeOffset LastModified => default;
        public long Size => stream.Length;
        public string ContentType => "image/png";
        public Stream OpenReadStream(long maxAllowedSize, CancellationToken cancellationToken) => stream;
    }

    [Fact]
    public async Task UploadedFile_IsReadAsADataUri_AndItsStreamClosed()
    {
        var stream = new TrackedStream(new byte[] { 1, 2, 3 });

        var dataUri = await ElnebexBrowserImage.GetImageBase64(new StreamFile(stream), ElnebexBrowserImage.MaxSize);

        // The bytes 1, 2, 3 encode to "AQID", and the prefix comes from StreamFile's image/png
        // content type.
        Assert.Equal("data:image/png;base64,AQID", dataUri);
        Assert.True(stream.Disposed);
    }

    [Fact]
    public async Task Uploader_NonImageFile_IsRefusedWithItsMessage()
    {
        await using var ctx = new TestHost(_server);
        var cut = ctx.Render<Uploader>();

        cut.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>()
            .UploadFiles(InputFileContent.CreateFromText("hello", "notes.txt", contentType: "text/plain"));

        var snackbar = ctx.Services.GetRequiredService<ISnackbar>();
        // The refusal message quotes the file's content type, and CurrentFile stays null, so
        // nothing is kept.
        Assert.Contains(snackbar.ShownSnackbars, s => s.Message == "Cannot upload files of type \"text/plain\"");
        Assert.Null(cut.Instance.CurrentFile);
    }

    [Fact]
    public async Task RejectedValue_ShowsTheFieldErrorsHumanized()
    {
        await using var ctx = new TestHost(_server);
        var cut = OpenFunction(ctx, "text2image_flux");

        // A prompt of 2001 characters is refused by the server. The test checks that server-side
        // field errors are rendered as "field: humanized error" under the general heading.
        await TypePrompt(cut, new string('a', 2001));
        await ClickRun(ctx, cut);

        cut.WaitForAssertion(() => Assert.Contains("Couldn't process the request due to the following errors:", cut.Markup), Wait);
        Assert.Contains("prompt: the text is too long", cut.Markup);
    }
}
