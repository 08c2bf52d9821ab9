/*
 * Renders a static help page about weighting parts of a prompt, building the render tree in code
 * rather than from markup. BuildRenderTree emits a title component and a page container whose
 * child content is BuildPage. BuildPage lays out explanatory text, headings, example prompts and
 * dividers through four small helpers, and then a row of five sample images. Each helper opens one
 * component at the sequence number it is given and uses the next one or two numbers for
 * attributes, so callers step their numbers by ten to keep them unique and stable across renders.
 */
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

[Route("/info/prompt-weights")]
public class InfoPromptWeighting : ComponentBase {
	/// <summary>
	/// BuildPage runs as the container's child fragment, so its sequence numbers belong to a
	/// separate block and may overlap 0 to 5 here.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenComponent<MyTitle>(0);
		builder.AddAttribute(1, "HeadTitle", "Prompt Weights");
		builder.AddAttribute(2, "Descr", "How to adjust the importance of parts of the prompt.");
		builder.CloseComponent();
		builder.AddMarkupContent(3, "\n\n");
		builder.OpenComponent<PageContainer>(4);
		// The cast turns the method group into a RenderFragment, whose signature matches
		// BuildPage's single RenderTreeBuilder parameter.
		builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPage);
		builder.CloseComponent();
	}

	private static void BuildPage(RenderTreeBuilder builder) {
		Text(builder, 10, b => b.AddContent(0, "It is often useful to adjust the importance of parts of the prompt. For example, you may want to make an object more or less prominent, or you may want to draw the AI's attention to instructions it may have missed."));
		Text(builder, 20, b => b.AddContent(0, "To do this, you can use the following simple syntax:"));

		Divider(builder, 30);
		Heading(builder, 40, b => {
			b.AddContent(0, "Append ");
			// AddMarkupContent inserts the string as HTML, so the code tags become elements, while
			// AddContent text is encoded and shown literally.
			b.AddMarkupContent(1, "<code>\"+\"</code> to a word to increase its importance, ");
			b.AddMarkupContent(2, "<code>\"-\"</code> to decrease it:");
		});
		Example(builder, 50, "photo of a pizza with pepperoni and cheese+");
		Example(builder, 60, "photo of a pizza with pepperoni and cheese-");

		Divider(builder, 70);
		Heading(builder, 80, b => {
			b.AddContent(0, "You can add as many ");
			b.AddMarkupContent(1, "<code>\"+\"</code> or ");
			b.AddMarkupContent(2, "<code>\"-\"</code> as you like to amplify its effect:");
		});
		Example(builder, 90, "photo of a pizza with pepperoni and cheese+++");
		Example(builder, 100, "photo of a pizza with pepperoni and cheese---");

		Divider(builder, 110);
		Heading(builder, 120, b => b.AddContent(0, "To apply weight to multiple words at once, enclose them in parentheses:"));
		Example(builder, 130, "photo of a pizza with (pepperoni and cheese)+");
		Example(builder, 140, "photo of a pizza with (pepperoni and cheese)-");

		Divider(builder, 150);
		Heading(builder, 160, b => {
			b.AddContent(0, "Instead of ");
			b.AddMarkupContent(1, "<code>\"+\"</code> or ");
			b.AddMarkupContent(2, "<code>\"-\"</code>, you can also use numbers between ");
			b.AddMarkupContent(3, "<code>\"0\"</code> and ");
			b.AddMarkupContent(4, "<code>\"2\"</code> (");
			// The br tag splits the heading so that the next sentence starts on its own line.
			b.AddMarkupContent(5, "<code>\"1\"</code> being the default weight).<br>\n    There are two possible syntaxes:");
		});
		Example(builder, 170, "photo of a pizza with (pepperoni and cheese:0.8)");
		Example(builder, 180, "photo of a pizza with (pepperoni and cheese:1.2)");
		Text(builder, 190, b => b.AddContent(0, "OR"));
		Example(builder, 200, "photo of a pizza with (pepperoni and cheese)0.8");
		Example(builder, 210, "photo of a pizza with (pepperoni and cheese)1.2");

		Divider(builder, 220);
		Heading(builder, 230, b => b.AddContent(0, "Adjusting the pepperoni / cheese ratio:"));

		builder.OpenComponent<MudContainer>(240);
		builder.AddAttribute(241, "Class", "d-flex flex-row gap-4 justify-center flex-wrap");
		builder.AddAttribute(242, "ChildContent", (RenderFragment)(b => {
			// The loop bound is inclusive, so it draws images 0 through 4. Sequence numbers 0 to 3
			// repeat on each pass, which the diff accepts as repeated output from the same code
			// position.
			for (int i = 0; i <= 4; i++) {
				string src = $"https://static.imagesite.example/samples/promptweight/pizza/{i}.png";
				b.OpenComponent<MudImage>(0);
				b.AddAttribute(1, "Src", src);
				b.AddAttribute(2, "Fluid", true);
				b.AddAttribute(3, "Style", "max-width: 256px");
				b.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Uses seq for the MudText and seq + 1 for its content.
	/// </summary>
	private static void Text(RenderTreeBuilder builder, int seq, RenderFragment content) {
		builder.OpenComponent<MudText>(seq);
		builder.AddAttribute(seq + 1, "ChildContent", content);
		builder.CloseComponent();
	}

	/// <summary>
	/// Uses seq through seq + 2, with h6 typography that sets headings apart from plain Text.
	/// </summary>
	private static void Heading(RenderTreeBuilder builder, int seq, RenderFragment content) {
		builder.OpenComponent<MudText>(seq);
		builder.AddAttribute(seq + 1, "Typo", Typo.h6);
		builder.AddAttribute(seq + 2, "ChildContent", content);
		builder.CloseComponent();
	}

	/// <summary>
	/// The prompt is put straight into the markup string, so any HTML characters in it would be
	/// parsed as markup rather than shown as typed.
	/// </summary>
	private static void Example(RenderTreeBuilder builder, int seq, string prompt) {
		Text(builder, seq, b => b.AddMarkupContent(0, $"<code>{prompt}</code>"));
	}

	/// <summary>
	/// Uses seq and seq + 1.
	/// </summary>
	private static void Divider(RenderTreeBuilder builder, int seq) {
		builder.OpenComponent<MudDivider>(seq);
		builder.AddAttribute(seq + 1, "Class", "my-4");
		builder.CloseComponent();
	}
}
