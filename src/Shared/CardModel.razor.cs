/*
 * Declares the link, image link, title and author parameters that a parent passes to this card
 * component.
 */
using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared;

public partial class CardModel : ComponentBase
{
	[Parameter] public string? Url { get; set; }
	[Parameter] public string? ImageUrl { get; set; }
	[Parameter] public string? Title { get; set; }
	[Parameter] public string? Author { get; set; }
}
