/*
 * Covers the model catalogue. Models are grouped into family lists, each model has its own page
 * with head metadata, and "Use Model" sends the user to the function page for the model's family
 * with that model preselected. Unknown ids go to the 404 page, model trigger words are added to
 * the prompt sent, and choosing a non-free model through the query switches Power Mode on.
 */
using Bunit;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client;
using Elnebex.Web.Client.Pages;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Client.Shared.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace Elnebex.Tests;

/// <summary>The model catalogue pages, and a model chosen from them.</summary>
public class CatalogPageTests
{
    [Fact]
    public async Task Models_GroupedByFamily_SortedByName_LinkingToTheirPage()
    {
        await using var ctx = new TestHost();

        var cut = ctx.RenderInLayout<Models>();

        var lists = cut.FindComponents<ModelShowcaseList>();
        // Five lists in this fixed order; the inpainting list comes last.
        Assert.Equal(new[] { "Flux", "Stable Diffusion XL Lightning", "Stable Diffusion XL", "Stable Diffusion 1/2", "Stable Diffusion Inpainting" },
            lists.Select(l => l.Instance.Title));
        // families[i] lists the families allowed in list i. The inpainting list (index 4) holds
        // sd1 models too, so it is told apart by IsInpaintingDiffusion.
        var families = new[] { new[] { "flux_schnell" }, new[] { "sdxl_lightning" }, new[] { "sdxl" }, new[] { "sd1", "sd2" }, new[] { "sd1" } };
        for (var i = 0; i < lists.Count; i++)
        {
            var cards = lists[i].FindComponents<ModelCard>().Select(c => c.Instance.Model).ToList();
            Assert.NotEmpty(cards);
            // Names must already be in the order the default string comparer gives.
            Assert.Equal(cards.Select(m => m.Name).Order(), cards.Select(m => m.Name));
            Assert.All(cards, m => Assert.Contains(m.Family, families[i]));
            // Only the last list holds inpainting models, and it holds nothing else.
            Assert.All(cards, m => Assert.Equal(i == 4, m.IsInpaintingDiffusion()));
        }
        Assert.NotEmpty(cut.FindAll("a[href='/model/rpg_5']"));
        Assert.Contains("RPG (Fantasy, Art)", cut.Markup);
    }

    [Fact]
    public async Task ModelPage_ShowsTheModel_WithJsonLdAndCanonicalInTheHead()
    {
        await using var ctx = new TestHost();
        // The HeadOutlet is rendered first so the head content set by ModelPage has somewhere to
        // appear.
        var head = ctx.Render<HeadOutlet>();

        var cut = ctx.RenderInLayout<ModelPage>(new() { ["Id"] = "rpg_5" });

        Assert.Contains("RPG", cut.Markup);
        Assert.Contains("by Anashel - Fantasy, Art - sd1", cut.Find(".mud-typography-button").TextContent);
        Assert.Contains("RPG: a sd1 model by Anashel.", cut.Markup);
        // The head content arrives after the page renders, so the check retries.
        head.WaitForAssertion(() => Assert.Equal("https://elnebex.com/model/rpg_5", head.Find("link[rel=canonical]").GetAttribute("href")));
        Assert.Contains("\"SoftwareApplication\"", head.Find("script[type='application/ld+json']").TextContent);
    }

    /// <summary>
    /// sd1 and sd2 models open /txt2img; XL, Lightning and Flux models open /text2image/sdxl with
    /// their function id in f; inpainting models open /text-inpainting.
    /// </summary>
    [Theory]
    [InlineData("rpg_5", "/txt2img?model=rpg_5")]
    [InlineData("stablediffusion_2_1_768px", "/txt2img?model=stablediffusion_2_1_768px")]
    [InlineData("juggernautxl_1024px", "/text2image/sdxl?f=text2image_sdxl&model=juggernautxl_1024px")]
    [InlineData("dreamshaperxl_lightning_1024px", "/text2image/sdxl?f=text2image_sdxl_lightning&model=dreamshaperxl_lightning_1024px")]
    [InlineData("flux_1_schnell", "/text2image/sdxl?f=text2image_flux&model=flux_1_schnell")]
    [InlineData("anything_4_5_inpaint", "/text-inpainting?model=anything_4_5_inpaint")]
    public async Task UseModel_OpensTheFamilyPage_WithTheModelPreselected(string id, string url)
    {
        await using var ctx = new TestHost();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var cut = ctx.RenderInLayout<ModelPage>(new() { ["Id"] = id });

        cut.FindAll("button").First(b => b.TextContent.Contains("Use Model On Elnebex")).Click();

        Assert.EndsWith(url, nav.Uri);
        // Renders the page the URL leads to. The navigation stays in place, so the page reads the
        // model from the query.
        var page = url.StartsWith("/text2image/sdxl")
            ? ctx.RenderInLayout<Text2ImageXL>()
            : ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = url.StartsWith("/txt2img") ? "text2image" : "text-inpainting" });
        var model = page.FindComponents<InSelect>().First(s => s.Instance.UiInput.Id == "model");
        // The chosen model becomes the default of the "model" select, and its name is shown.
        Assert.Equal(id, model.Instance.UiInput.Default);
        Assert.Contains(App.Builtin.DiffusionModels[id].Name, model.Markup);
    }

    [Fact]
    public async Task ModelPage_UnknownId_LeadsToNotFound()
    {
        await using var ctx = new TestHost();

        ctx.RenderInLayout<ModelPage>(new() { ["Id"] = "no_such_model" });

        // An unknown id sends the user to /404.
        Assert.EndsWith("/404", ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task UpdateOct23_ShowsACardForEachListedModel()
    {
        await using var ctx = new TestHost();

        var cut = ctx.RenderInLayout<InfoUpdateOct23>();

        var urls = cut.FindComponents<CardModel>().Select(c => c.Instance.Url).ToList();
        // Thirteen model cards, each linking to a /model/ page.
        Assert.Equal(13, urls.Count);
        Assert.Contains("/model/juggernautxl_1024px", urls);
        Assert.Contains("/model/anything_4_5_inpaint", urls);
        Assert.Contains("by SG_161222", cut.Markup);
    }

    [Theory]
    [InlineData("rpg_5", "rpg style, a knight, detailed")]
    [InlineData("dreamix_1", "dreamix style, a knight")]
    [InlineData("toonify_2", "a knight")]
    public async Task ModelTriggers_AreAppliedToThePromptSent(string model, string sent)
    {
        // The handler answers the run with one image and records the form sent.
        var handler = new ScriptedHandler().ThenImage();
        await using var ctx = new TestHost(handler: handler);
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/txt2img?model=" + model);
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image" });

        await JobTests.TypePrompt(cut, "a knight");
        await JobTests.ClickRun(ctx, cut);

        cut.WaitForAssertion(() => Assert.Single(handler.Forms), TimeSpan.FromSeconds(5));
        // rpg_5 wraps the prompt in its triggers, dreamix_1 only prefixes it, and toonify_2 leaves
        // it unchanged.
        Assert.Equal(sent, handler.Forms[0]["prompt"]);
        Assert.Equal(model, handler.Forms[0]["model"]);
    }

    [Fact]
    public async Task ModelNotFree_ChosenThroughQuery_TurnsPowerModeOn()
    {
        await using var ctx = new TestHost();
        // cyberrealistic_3_3 is not a free model; Power Mode is still off before the page reads
        // the query.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/txt2img?model=cyberrealistic_3_3");
        Assert.False(ctx.Controller.IsPowerMode());

        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image" });

        // Reading the non-free model from the query turns Power Mode on, and the model is
        // selected.
        Assert.True(ctx.Controller.IsPowerMode());
        Assert.Contains("CyberRealistic", cut.FindComponents<InSelect>().First(s => s.Instance.UiInput.Id == "model").Markup);
    }
}
