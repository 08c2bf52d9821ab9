namespace Elnebex.Web.Client.Types;

/// <summary>The browser could not decode the chosen file as an image.</summary>
public class ImageUnableToLoadException : Exception
{
}
