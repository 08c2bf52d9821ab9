/*
 * Wraps whatever content a parent places between its tags, which arrives through ChildContent.
 */
using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared
{
    public partial class PageContainer
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }
    }
}
