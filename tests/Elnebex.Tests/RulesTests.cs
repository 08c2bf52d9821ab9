/*
 * Unit-level checks of the value and constraint types, function validation and multipart encoding.
 * They also test JobInstance's request loop, driven by a ScriptedHandler instead of a server. The
 * value tests repeat the same assertions on a map and on its JSON round trip, so both
 * serialization directions are covered. The JobInstance tests render the component with a single
 * job, which starts its request on render, and count the handler's calls to tell a retry from a
 * one-shot failure.
 */
extern alias stubs;
using System.Net;
using System.Text.Json;
using Bunit;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Lib.Objects.Functions.Constraints;
using Elnebex.Web.Client;
using Elnebex.Web.Client.Api;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Client.Types;
using Renderer = stubs::Elnebex.Stubs.Renderer;
using StubImage = stubs::Elnebex.Stubs.StubImage;

namespace Elnebex.Tests;

/// <summary>The rules that jobs rest on: values, constraints, the form body, and JobInstance's retry loop.</summary>
public class RulesTests
{
    [Fact]
    public void ValueMap_ConvertsNumbersAndText_FromValuesAndFromJson()
    {
        var map = new ElnebexValueMap
        {
            ["count"] = ElnebexValue.Float(3.7),
            ["seed"] = ElnebexValue.Seed(42),
            ["model"] = new ElnebexValue { Type = ElnebexType.Enum, Value = "rpg_5" },
            ["steps"] = ElnebexValue.String("12"),
        };
        var read = JsonSerializer.Deserialize<ElnebexValueMap>(JsonSerializer.Serialize(map));

        foreach (var m in new[] { map, read })
        {
            // Float 3.7 reads back as integer 3, so the conversion truncates rather than rounds,
            // and the string "12" parses to 12.
            Assert.Equal(3, m.GetAsInteger("count"));
            Assert.True(m.TryGetNumeric("seed", out var seed) && seed == 42);
            Assert.True(m.TryGetStringOrEnum("model", out var model) && model == "rpg_5");
            Assert.Equal(12, m.GetAsInteger("steps"));
            // A seed value is neither a string nor an enum, so TryGetStringOrEnum fails on it; a
            // missing key gives null.
            Assert.False(m.TryGetStringOrEnum("seed", out _));
            Assert.Null(m.GetAsInteger("missing"));
        }
        // Replacing an entry in the shallow copy leaves the original map's entry at 42.
        var copy = map.CopyShallow();
        copy["seed"] = ElnebexValue.Seed(43);
        Assert.Equal(42, map.GetAsInteger("seed"));
    }

    [Fact]
    public void Constraints_RefuseOutOfRangeValues_WithTheirError()
    {
        // The range 1 to 4 is inclusive: 0 and 5 fail, 4 passes with a null error, and a string
        // fails on its type.
        var range = new ElnebexParameterConstraint[] { new ConstraintIntRange { MinValue = 1, MaxValue = 4 } };
        Assert.Equal(ConstraintError.BelowMinimum, range.Check(ElnebexValue.Integer(0)));
        Assert.Equal(ConstraintError.AboveMaximum, range.Check(ElnebexValue.Integer(5)));
        Assert.Null(range.Check(ElnebexValue.Integer(4)));
        Assert.Equal(ConstraintError.InvalidType, range.Check(ElnebexValue.String("four")));
        Assert.Equal("1", range.GetMinAsString());

        Assert.Equal(ConstraintError.NotAllowedValue, new ConstraintEnum { Values = new[] { "2" } }.Check(ElnebexValue.Integer(4)));
        // The bounds apply to each side separately: 63×200 fails the minimum on its width, and
        // 1025×64 fails the maximum.
        var size = new ConstraintImageSize { Min = 64, Max = 1024 };
        Assert.Equal(ConstraintError.ImageTooSmall, size.Check(ElnebexValue.Image(new StubImage(Renderer.Png(63, 200, "a")))));
        Assert.Equal(ConstraintError.ImageTooLarge, size.Check(ElnebexValue.Image(new StubImage(Renderer.Png(1025, 64, "a")))));
        // The empty string passes the SHA256 constraint, while 64 'g' characters fail because 'g'
        // is not a hex digit.
        Assert.Null(new ConstraintSha256().Check(ElnebexValue.String("")));
        Assert.Equal(ConstraintError.NotSha256, new ConstraintSha256().Check(ElnebexValue.String(new string('g', 64))));
        Assert.Equal("not a valid SHA256 hash", ConstraintError.NotSha256.HumanifyConstraintError());
    }

    [Fact]
    public void Validate_UsesTheFreeRangeForFreeJobs_AndNamesMissingRequiredInputs()
    {
        var upscale = App.GetFunction("upscale");
        var input = new ElnebexValueMap { ["upscale_factor"] = ElnebexValue.Integer(4) };

        // For a free job, an upscale factor of 4 is outside the allowed values, but a paid job
        // accepts it. The missing image is reported as Required in both cases.
        var free = upscale.Validate(input, isFree: true);
        Assert.Equal(new[] { "Required" }, free["image"]);
        Assert.Equal(new[] { "NotAllowedValue" }, free["upscale_factor"]);
        Assert.False(upscale.Validate(input, isFree: false).ContainsKey("upscale_factor"));
    }

    [Fact]
    public async Task Multipart_TextAsFields_ImagesAsPngParts()
    {
        var png = Renderer.Png(70, 70, "part");
        var builder = new MultipartBuilder();
        builder.Add("prompt", "a cat");
        builder.Add("face_enhance", true);
        builder.Add("guidance", 7.5);
        // The null seed produces no part. The boolean is written as "true" and the double as
        // "7.5", and the image part carries the decoded PNG bytes named image.png.
        builder.Add("seed", null);
        builder.Add("image", new ElnebexBrowserImage { Base64 = "data:image/png;base64," + Convert.ToBase64String(png) });

        var parts = builder.Content.ToDictionary(p => p.Headers.ContentDisposition!.Name!.Trim('"'));
        Assert.Equal(new[] { "prompt", "face_enhance", "guidance", "image" }, parts.Keys);
        Assert.Equal("true", await parts["face_enhance"].ReadAsStringAsync());
        Assert.Equal("7.5", await parts["guidance"].ReadAsStringAsync());
        Assert.Equal("image.png", parts["image"].Headers.ContentDisposition!.FileName!.Trim('"'));
        Assert.Equal("image/png", parts["image"].Headers.ContentType!.MediaType);
        Assert.Equal(png, await parts["image"].ReadAsByteArrayAsync());
    }

    private static IRenderedComponent<JobInstance> RenderJob(TestHost ctx, bool isPaid = false)
    {
        var input = new ElnebexValueMap { ["prompt"] = ElnebexValue.String("x") };
        var job = JobInstance.JobInstanceModel.FromJobBatchCount(new JobInstance.JobToSubmit("text2image_flux", input, isPaid, Guid.NewGuid()), 0);
        return ctx.Render<JobInstance>(p => p.Add(j => j.Job, job));
    }

    [Theory]
    [InlineData(HttpStatusCode.PaymentRequired, "Balance too low")]
    [InlineData(HttpStatusCode.Conflict, "HTTP Conflict")]
    [InlineData(HttpStatusCode.Unauthorized, "Couldn't process the request due to an error code: unauthorized")]
    public async Task JobInstance_RefusedRequest_ShowsItsMessageWithoutRetrying(HttpStatusCode status, string message)
    {
        var handler = new ScriptedHandler().Then(status);
        await using var ctx = new TestHost(handler: handler);

        // The Conflict case runs as an unpaid job and the others as paid ones. Each status must
        // show its message after exactly one call, with no retry.
        var cut = RenderJob(ctx, isPaid: status != HttpStatusCode.Conflict);

        cut.WaitForAssertion(() => Assert.Contains(message, cut.Markup), TimeSpan.FromSeconds(5));
        Assert.Equal(1, handler.Calls);
    }

    [Fact]
    public async Task JobInstance_RateLimited_WaitsAndRetries()
    {
        var release = new TaskCompletionSource();
        var image = new ByteArrayContent(Renderer.Png(8, 8, "ok"));
        image.Headers.ContentType = new("image/png");
        // The first call answers 429 once released; the second returns a PNG.
        var handler = new ScriptedHandler().ThenWait(release, HttpStatusCode.TooManyRequests).Then(HttpStatusCode.OK, image);
        await using var ctx = new TestHost(handler: handler);

        var cut = RenderJob(ctx);
        // Both delays are set to zero before the 429 is released, so the retry runs at once and
        // the test sees exactly two calls.
        cut.Instance.RateLimitDelay = cut.Instance.RetryDelay = TimeSpan.Zero;
        release.SetResult();

        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindComponents<ImageOutput>()), TimeSpan.FromSeconds(5));
        Assert.Equal(2, handler.Calls);
    }

    [Fact]
    public async Task JobInstance_Disposed_CancelsQuietly()
    {
        // A reply that never arrives, so the job stays in flight until it is disposed.
        var handler = new ScriptedHandler().ThenWait(new TaskCompletionSource(), HttpStatusCode.OK);
        await using var ctx = new TestHost(handler: handler);
        var finished = new TaskCompletionSource<JobInstance.JobInstanceModel>();
        var input = new ElnebexValueMap();
        var job = JobInstance.JobInstanceModel.FromJobBatchCount(new JobInstance.JobToSubmit("upscale", input, false, Guid.NewGuid()), 0);
        var cut = ctx.Render<JobInstance>(p => p.Add(j => j.Job, job).Add(j => j.OnFinish, m => finished.SetResult(m)));
        // Polls at most 50 times, 100 ms apart, until the first request has gone out.
        for (var i = 0; i < 50 && handler.Calls == 0; i++)
        {
            await Task.Delay(100);
        }

        cut.Instance.Dispose();

        // Disposal still reports a finished model through OnFinish, shows no error alert and makes
        // no second call.
        Assert.True((await finished.Task.WaitAsync(TimeSpan.FromSeconds(5))).IsFinished);
        Assert.DoesNotContain("mud-alert", cut.Markup);
        Assert.Equal(1, handler.Calls);
    }
}
