namespace Elnebex.Lib.Interfaces;

/// <summary>An image that can be sent as a job input.</summary>
public interface IElnebexImage
{
    int Width { get; }
    int Height { get; }
    Task<IElnebexImage> ResizeAsync(int width, int height);
    IElnebexImage Resize(int w, int h);
    Stream Serialize();
}
