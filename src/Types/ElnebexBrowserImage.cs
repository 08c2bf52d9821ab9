/*
 * Wraps a browser-selected file as an image by reading up to MaxSize bytes into a base64 data URI
 * and asking a JavaScript "getImageSize" function for its width and height. Create is the factory
 * that fills every property, and ResizeAsync goes through it again on a browser-resized PNG.
 * Script failures during loading surface as ImageUnableToLoadException.
 */
using Elnebex.Lib.Interfaces;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Elnebex.Web.Client.Types;
public class ElnebexBrowserImage : IElnebexImage
  {
    public const int MaxSize = 20_000_000;

    public static async Task<ElnebexBrowserImage> Create(IBrowserFile file, IJSRuntime js)
    {
      try
      {
        var b64 = await GetImageBase64(file, MaxSize);
        var (w, h) = await GetImageSizeFromBase64(js, b64);
        return new ElnebexBrowserImage
        {
          File = file,
          Width = w,
          Height = h,
          Base64 = b64,
          Js = js
        };
      }
      catch (JSException)
      {
        // A JSException from the script call, for example on data that is not a usable image, is
        // turned into the domain-specific exception for callers.
        throw new ImageUnableToLoadException();
      }
    }

    public IJSRuntime Js { get; set; } = default!;

    public IBrowserFile File { get; init; } = default!;
    public string Base64 { get; init; } = default!;
    public int Width { get; init; }
    public int Height { get; init; }

    public async Task<IElnebexImage> ResizeAsync(int width, int height)
    {
      // The browser produces a new PNG file, and Create reads it and measures it again, so the
      // returned size comes from the script rather than from the requested width and height.
      return await Create(await File.RequestImageFileAsync("image/png", width, height), Js);
    }

    public IElnebexImage Resize(int w, int h)
    {
      throw new NotSupportedException();
    }

    public Stream Serialize()
    {
      return File.OpenReadStream(MaxSize);
    }

    /// <summary>
    /// Reads the given file as a byte[], converts the content to base64, and prepends the metadata.
    /// </summary>
    public static async Task<string> GetImageBase64(IBrowserFile file, int maxSize)
    {
      await using var stream = file.OpenReadStream(maxSize);
      var mem = new MemoryStream();
      await stream.CopyToAsync(mem);
      return GetImageBase64(file.ContentType, mem.ToArray());
    }

    /// <summary>
    /// Encodes the given image as a data URI. Prepends the contentType to the base64 string.
    /// </summary>
    public static string GetImageBase64(string contentType, byte[] image)
    {
      // For example, content type "image/png" with bytes {1, 2, 3} gives
      // "data:image/png;base64,AQID".
      return $"data:{contentType};base64," + Convert.ToBase64String(image);
    }

    /// <summary>
    /// Prepends the given base64 data with standard metadata ("data:{contentType};base64,").
    /// </summary>
    public static string WrapBase64(string contentType, string base64)
    {
      return $"data:{contentType};base64," + base64;
    }

    public static async Task<(int Width, int Height)> GetImageSizeFromBase64(IJSRuntime js,
      string b64)
    {
      // The script must return an array with the width at index 0 and the height at index 1.
      var size = await js.InvokeAsync<int[]>("getImageSize", b64);
      return (size[0], size[1]);
    }
  }
