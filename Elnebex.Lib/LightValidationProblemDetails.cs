namespace Elnebex.Lib;

/// <summary>The body of a 400 answer: a title and the errors of each field.</summary>
public class LightValidationProblemDetails
{
    public string? Title { get; set; }
    public int? Status { get; set; }
    public Dictionary<string, string[]>? Errors { get; set; }
}
