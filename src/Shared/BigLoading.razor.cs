/*
 * Declares the single Text parameter that a parent component passes in.
 */
using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared;

public partial class BigLoading : ComponentBase
{
	[Parameter] public string Text { get; set; }
}
