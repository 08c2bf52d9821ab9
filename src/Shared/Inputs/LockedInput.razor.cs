/*
 * Component holding only an optional UiInput parameter, with no logic of its own.
 */
using Elnebex.Lib.Objects.Functions;
using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared.Inputs;

public partial class LockedInput : ComponentBase
{
    [Parameter] public ElnebexUiInput? UiInput { get; set; }
}
