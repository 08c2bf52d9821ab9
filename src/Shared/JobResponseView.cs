/*
 * Turns an HTTP response into on-screen output. Update clears the previous result, then branches
 * on the response's media type. For a supported image type it stores a data URI, plus a download
 * name from a response header. For JSON it deserializes a job submission result. Update then asks
 * for a re-render, and BuildRenderTree shows the job's output files, the image, or nothing.
 */
using System.Net.Http.Json;
using Elnebex.Lib.Objects.Api;
using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared;

public class JobResponseView : ComponentBase
{
    private JobSubmitResponse _job;
    private string _imageBase64;
    private string _imageFilename;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // ResetState leaves at most one of the two results set, so checking the job first only
        // sets priority.
        if (_job != null)
        {
            __builder.OpenComponent<JobDisplayFiles>(0);
            __builder.AddAttribute(1, "Entry", _job.Tx);
            __builder.AddAttribute(2, "FileId", "file.output");
            __builder.CloseComponent();
        }
        else if (_imageBase64 != null)
        {
            __builder.OpenComponent<ImageOutput>(3);
            __builder.AddAttribute(4, "Image", _imageBase64);
            __builder.AddAttribute(5, "DownloadFilename", _imageFilename);
            __builder.CloseComponent();
        }
    }

    public async Task Update(HttpResponseMessage msg)
    {
        // Clearing first means a response with an unlisted or missing media type renders nothing,
        // rather than leaving the previous result on screen.
        ResetState();
        switch (msg.Content.Headers.ContentType?.MediaType)
        {
            case "image/webp":
            case "image/jpeg":
            case "image/png":
                var type = msg.Content.Headers.ContentType?.MediaType;
                var bytes = await msg.Content.ReadAsByteArrayAsync();
                var base64 = Convert.ToBase64String(bytes);
                // A PNG response becomes "data:image/png;base64,<payload>", which the image
                // component can use directly as a source.
                _imageBase64 = "data:" + type + ";base64," + base64;
                // Only the first header value is used; without the header the filename stays null.
                if (msg.Headers.TryGetValues("x-filename", out var files))
                    _imageFilename = files.FirstOrDefault();

                break;
            case "application/json":
                _job = await msg.Content.ReadFromJsonAsync<JobSubmitResponse>();
                break;
        }


        // Update runs outside the component's own event handling, so the re-render has to be
        // requested here.
        StateHasChanged();
    }


    private void ResetState()
    {
        _job = null;
        _imageBase64 = null;
        _imageFilename = null;
    }
}
