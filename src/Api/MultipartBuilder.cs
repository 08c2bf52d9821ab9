/*
 * Builds a multipart form body in Content, one part per Add call. Images become PNG file parts,
 * other values become text fields, and null values are skipped. ReadImage decodes a browser
 * image's base64 data URI directly and serializes any other image into a memory buffer.
 */
using System.Globalization;
using System.Net.Http.Headers;
using Elnebex.Lib.Interfaces;
using Elnebex.Web.Client.Types;

namespace Elnebex.Web.Client.Api;

/// <summary>Builds a job's form body: text values as fields, images as PNG file parts.</summary>
public class MultipartBuilder
{
    public MultipartFormDataContent Content { get; } = new();

    public void Add(string key, object? value)
    {
        switch (value)
        {
            case null:
                return;
            case IElnebexImage image:
                var file = new ByteArrayContent(ReadImage(image));
                file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                // The file name is the key plus ".png", so the key "mask" gives "mask.png".
                Content.Add(file, key, key + ".png");
                return;
            // Written in lowercase, where bool's own ToString would give "True" or "False".
            case bool b:
                Content.Add(new StringContent(b ? "true" : "false"), key);
                return;
            case IFormattable f:
                // The invariant culture keeps output the same on every locale: 1.5 stays "1.5",
                // not "1,5".
                Content.Add(new StringContent(f.ToString(null, CultureInfo.InvariantCulture)), key);
                return;
            default:
                Content.Add(new StringContent(value.ToString() ?? ""), key);
                return;
        }
    }

    private static byte[] ReadImage(IElnebexImage image)
    {
        // A browser file can only be read asynchronously: its data URI is already in memory.
        if (image is ElnebexBrowserImage browserImage)
        {
            // Drops everything up to and including the first comma, which is the
            // "data:...;base64," prefix. If there is no comma, IndexOf gives -1 and the whole
            // string is decoded.
            return Convert.FromBase64String(browserImage.Base64[(browserImage.Base64.IndexOf(',') + 1)..]);
        }
        using var stream = new MemoryStream();
        image.Serialize().CopyTo(stream);
        return stream.ToArray();
    }
}
