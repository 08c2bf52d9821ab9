/*
 * Fetches one file from the API, identified by Path and Offset, and displays it through
 * ElnebexFileDisplay. A 256px skeleton is shown until the first response arrives. The fetch reruns
 * on every parameter update, and the previous File stays on screen while a new request is pending.
 */
using Elnebex.Lib.Objects.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Shared
{
    public class ElnebexRemoteFileDisplay : ComponentBase
    {
        [Parameter]
        public string? Path { get; set; }
        [Parameter]
        public int Offset { get; set; }

        [Inject]
        private ElnebexClientController Controller { get; set; }

        private HttpFile? File { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (File == null)
            {
                builder.OpenComponent<MudSkeleton>(0);
                builder.AddAttribute(1, "SkeletonType", SkeletonType.Rectangle);
                builder.AddAttribute(2, "Width", "100%");
                builder.AddAttribute(3, "Height", "256px");
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<ElnebexFileDisplay>(4);
            builder.AddAttribute(5, "File", File);
            builder.CloseComponent();
        }

        protected override async Task OnParametersSetAsync()
        {
            // A null Path becomes an empty path. The path is escaped whole, so "a/b c" is sent as
            // "a%2Fb%20c".
            var url = new Uri($"{App.Conf.ApiUrl}/web/file/?path={Uri.EscapeDataString(Path ?? "")}&offset={Offset}");
            // The response is disposed at the end of this method, after its body has been read
            // into memory.
            using var response = await Controller.Http.SendAsync(Controller.AccountApiClient.ToAuthenticatedHttpRequest(HttpMethod.Get, url, null));
            // Any non-success status maps to HttpFile.Deleted, so the child shows its "deleted /
            // expired" alert. ContentType comes from the content headers, while Headers holds only
            // the response headers, which is where ElnebexFileDisplay looks up x-filename.
            File = !response.IsSuccessStatusCode ? HttpFile.Deleted : new HttpFile
            {
                ContentType = response.Content.Headers.ContentType?.MediaType,
                Data = await response.Content.ReadAsByteArrayAsync(),
                Headers = response.Headers.ToDictionary(h => h.Key, h => h.Value),
            };
        }
    }
}
