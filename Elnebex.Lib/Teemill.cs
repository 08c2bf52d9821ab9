/*
 * Fields of a shop product: its name, image, link and optional price.
 */
namespace Elnebex.Lib.Teemill;

public class TeemillProductResponse
{
    public string? Name { get; set; }
    public string? Image { get; set; }
    public string? Url { get; set; }
    public decimal? Price { get; set; }
}
