/*
 * Renders a static announcement page that lists model identifiers in four groups, each shown
 * through a card list component. BuildRenderTree wraps BuildPage in a title and a page container.
 * BuildPage alternates section titles, card lists and dividers, with one alert above the first
 * list and an inline icon in one title. The id arrays and the icon strings are static, so every
 * render shares them. The helpers use the given sequence number plus up to three more, and callers
 * space their numbers by ten.
 */
using System.Linq;
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

[Route("/info/update-oct-2023")]
public class InfoUpdateOct23 : ComponentBase {
	/// <summary>
	/// Each array is sorted once during static initialization with the default string comparer, so
	/// the list receives alphabetical order rather than the literal order; for example,
	/// bluepencilxl_1024px comes before juggernautxl_1024px.
	/// </summary>
	private static string[] XlModels=new[]{"juggernautxl_1024px","bluepencilxl_1024px"}.OrderBy(i=>i).ToArray();
	private static string[] Sd1Models=new[]{"rpg_5","toonify_2","dreamix_1","furrytoonmix"}.OrderBy(i=>i).ToArray();
	private static string[] Sd1PowerModeModels=new[]{"cyberrealistic_3_3","icbinp_seco","realistic_vision_5_1"}.OrderBy(i=>i).ToArray();
	private static string[] Sd1InpaintingModels=new[]{"cyberrealistic_3_3_inpaint","icbinp_seco_inpaint","realistic_vision_5_1_inpaint","anything_4_5_inpaint"}.OrderBy(i=>i).ToArray();

	/// <summary>
	/// These strings hold SVG inner markup, which MudBlazor icon parameters take as plain strings.
	/// </summary>
	private const string NewIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\" x=\"0\"/></g><g><g><g><path d=\"M20,4H4C2.89,4,2.01,4.89,2.01,6L2,18c0,1.11,0.89,2,2,2h16c1.11,0,2-0.89,2-2V6C22,4.89,21.11,4,20,4z M8.5,15H7.3 l-2.55-3.5V15H3.5V9h1.25l2.5,3.5V9H8.5V15z M13.5,10.26H11v1.12h2.5v1.26H11v1.11h2.5V15h-4V9h4V10.26z M20.5,14 c0,0.55-0.45,1-1,1h-4c-0.55,0-1-0.45-1-1V9h1.25v4.51h1.13V9.99h1.25v3.51h1.12V9h1.25V14z\"/></g></g></g>";
	private const string PowerModeIcon = "<path d=\"M11 21h-1l1-7H7.5c-.58 0-.57-.32-.38-.66.19-.34.05-.08.07-.12C8.48 10.94 10.42 7.54 13 3h1l-1 7h3.5c.49 0 .56.33.47.51l-.07.15C12.96 17.55 11 21 11 21z\"/>";

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenComponent<MyTitle>(0);
		builder.AddAttribute(1, "HeadTitle", "Oct 2023 Model Update");
		builder.AddAttribute(2, "Descr", "New models and features added in October 2023.");
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\n\n");
		builder.OpenComponent<PageContainer>(4);
		builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPage);
		builder.CloseComponent();
	}

	private static void BuildPage(RenderTreeBuilder builder) {
		builder.OpenComponent<MudText>(10);
		// The surrounding newlines are only whitespace inside the markup.
		builder.AddAttribute(11, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "\n    Click on a model's card to use it.\n")));
		builder.CloseComponent();
		Divider(builder, 20);

		SectionTitle(builder, 30, b => b.AddContent(0, "XL Models (updated)"));
		// A filled, elevated alert with a custom icon highlights the change to the first group.
		builder.OpenComponent<MudAlert>(40);
		builder.AddAttribute(41, "Severity", Severity.Normal);
		builder.AddAttribute(42, "Icon", NewIcon);
		builder.AddAttribute(43, "Elevation", 4);
		builder.AddAttribute(44, "Variant", Variant.Filled);
		builder.AddAttribute(45, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "\n    All XL models now support multi-image generation, using up to 4 GPUs in parallel. This is a major performance boost for XL models.<br>\n    Use the \"Count\" slider to select the number of images to generate.\n")));
		builder.CloseComponent();
		CardList(builder, 50, XlModels);
		Divider(builder, 60);

		SectionTitle(builder, 70, b => b.AddContent(0, "SD1 Models (new)"));
		CardList(builder, 80, Sd1Models);
		Divider(builder, 90);

		// This title fragment mixes text with an inline MudIcon. Its sequence numbers 0 to 5 are
		// independent of the outer builder's.
		SectionTitle(builder, 100, b => {
			b.AddContent(0, "SD1 Models (");
			b.OpenComponent<MudIcon>(1);
			b.AddAttribute(2, "Icon", PowerModeIcon);
			b.AddAttribute(3, "Color", Color.Success);
			b.AddAttribute(4, "Style", "vertical-align: middle;");
			b.CloseComponent();
			b.AddContent(5, " new Power Mode exclusives)");
		});
		CardList(builder, 110, Sd1PowerModeModels);
		Divider(builder, 120);

		SectionTitle(builder, 130, b => b.AddContent(0, "SD1 Inpainting Models (new)"));
		CardList(builder, 140, Sd1InpaintingModels);
		Divider(builder, 150);
	}

	/// <summary>
	/// Uses seq through seq + 3, and GutterBottom adds space under the title.
	/// </summary>
	private static void SectionTitle(RenderTreeBuilder builder, int seq, RenderFragment content) {
		builder.OpenComponent<MudText>(seq);
		builder.AddAttribute(seq + 1, "Typo", Typo.h6);
		builder.AddAttribute(seq + 2, "GutterBottom", true);
		builder.AddAttribute(seq + 3, "ChildContent", content);
		builder.CloseComponent();
	}

	/// <summary>
	/// The shared static array is passed by reference, so every render hands over the same
	/// instance.
	/// </summary>
	private static void CardList(RenderTreeBuilder builder, int seq, string[] ids) {
		builder.OpenComponent<SimpleModelCardList>(seq);
		builder.AddAttribute(seq + 1, "Ids", ids);
		builder.CloseComponent();
	}

	/// <summary>
	/// Uses seq and seq + 1, with wider margins than the help page's dividers.
	/// </summary>
	private static void Divider(RenderTreeBuilder builder, int seq) {
		builder.OpenComponent<MudDivider>(seq);
		builder.AddAttribute(seq + 1, "Class", "mt-4 mb-8");
		builder.CloseComponent();
	}
}
