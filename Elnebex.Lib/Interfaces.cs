namespace Elnebex.Lib.Interfaces;

/// <summary>An image that can be sent as a job input.</summary>
public interface IElnebexImage
{
    int Width { get; }
    int Height { get; }
    Stream Serialize();
}
