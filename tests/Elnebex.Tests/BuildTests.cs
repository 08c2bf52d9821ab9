/*
 * Checks how the built-in function views are assembled and rendered. The flux view replaces its
 * raw size and LoRA inputs with composite widgets, and each call to GetDefaultFunctionView returns
 * its own copy. Settings written with dots still parse under a comma-decimal culture, and inputs
 * marked VisibleIfFree are hidden outside free mode.
 */
using System.Globalization;
using Bunit;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Client.Shared.Inputs;
using MudBlazor;

namespace Elnebex.Tests;

public class BuildTests
{
    [Fact]
    public void FluxView_HoldsResolutionAndLoraSetup_InPlaceOfSizeAndLoraInputs()
    {
        var view = App.GetDefaultFunctionView("text2image_flux");

        var resolution = Assert.Single(view.InputsMain, i => i.Id == "aspect_ratio");
        Assert.Equal(ElnebexUiWidget.AspectRatio, resolution.WidgetKind);
        var lora = Assert.Single(view.InputsAdvanced, i => i.Id == "lora_setup");
        Assert.Equal(ElnebexUiWidget.LoraSetup, lora.WidgetKind);
        Assert.Equal("2", lora.Conf["count"]);
        // The composite widgets take the place of the raw inputs, so none of these ids may appear
        // anywhere in the view.
        Assert.DoesNotContain(view.AllInputs(), i => i.Id is "width" or "height" or "lora1" or "lora1_strength");
    }

    [Fact]
    public void DefaultView_IsAFreshCopy()
    {
        // Changes the default on a view that was just returned.
        App.GetDefaultFunctionView("text2image").InputsMain.First(i => i.Id == "model").Default = "rpg_5";

        // A new call still yields "dreamix_1", so the earlier change did not reach the shared
        // function data.
        Assert.Equal("dreamix_1", App.GetDefaultFunctionView("text2image").InputsMain.First(i => i.Id == "model").Default);
    }

    [Fact]
    public async Task FunctionPage_Flux_RendersItsInputsAndRun()
    {
        await using var ctx = new TestHost();

        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_flux" });

        cut.WaitForAssertion(() => Assert.Contains("Run", cut.FindComponent<DrawButton>().Markup));
        Assert.Contains("Prompt", cut.Markup);
        Assert.Contains("Resolution", cut.Markup);
        Assert.Single(cut.FindComponents<InAspectRatio>());
        Assert.Single(cut.FindComponents<InLora>());
        Assert.Equal("text2image_flux", ctx.Controller.State.CurrentActiveFunction);
    }

    [Fact]
    public async Task FunctionPage_InACommaCulture_ReadsTheDotFormattedSettings()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so any culture-dependent parsing or formatting of
        // the dot-written settings would go wrong here. The finally block restores the culture so
        // later tests are unaffected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            await using var ctx = new TestHost();
            var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "controlnet" });

            var guidance = cut.FindComponents<InSlider<double>>().Single(s => s.Instance.UiInput.Id == "guidance");
            // A step of "0.5" must come out as 0.5, not as 5 or a parse failure.
            Assert.Equal(0.5, guidance.FindComponent<MudSlider<double>>().Instance.Step);
            var values = new ElnebexValueMap();
            // Every widget writes its value into the map, as a run would.
            foreach (var widget in cut.FindComponents<MultiInput>().SelectMany(m => m.Instance.EnumerateWidgets()))
            {
                widget.GetValue(values);
            }
            // Guidance and width read as 7.0 and 512.0.
            Assert.Equal((7.0, 512.0), (values["guidance"].AsNumber(), values["width"].AsNumber()));

            var preview = ctx.Render<ImageSizePreview>(p => p.Add(s => s.Width, 3).Add(s => s.Height, 4));
            // 3 × 4 must become 1.5rem × 2rem, written with dots even though the current culture
            // would format "1,5".
            Assert.Equal("width: 1.5rem; height: 2rem;", preview.Find(".preview-inner").GetAttribute("style"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task MultiInput_ShowsAFreeOnlyInput_OnlyInFreeMode()
    {
        await using var ctx = new TestHost();
        var input = new ElnebexUiInput { Id = "note", Type = ElnebexType.String, WidgetKind = ElnebexUiWidget.Text, Visibility = ElnebexVisibility.VisibleIfFree };

        var cut = ctx.Render<MultiInput>(p => p.Add(m => m.Parameters, new[] { input }).Add(m => m.IsFree, true));
        // A VisibleIfFree input is shown while IsFree is true.
        Assert.DoesNotContain("d-none", cut.Find(".mud-container").ClassName);

        // Re-renders with IsFree changed to false; the container then gets "d-none" and is hidden.
        cut.Render(p => p.Add(m => m.IsFree, false));
        Assert.Contains("d-none", cut.Find(".mud-container").ClassName);
    }
}
