/*
 * Turns a small markdown subset into a flat list of typed line nodes. Parse classifies each
 * trimmed line on its own, and LoadFromEmbeddedResource finds and parses a bundled document.
 * CoalesceText can then merge runs of text lines into paragraphs.
 */
namespace Elnebex.Utils;

public enum MarkNodeType
{
    H1,
    H2,
    H3,
    Text,
    ListItem,
    Separator,
    Empty,
}

public record MarkNode(MarkNodeType Type, string Content);

/// <summary>A small subset of markdown: headings, text, list items, separators and blank lines.</summary>
public static class MiniMark
{
    /// <summary>Parses an embedded resource of any loaded assembly.</summary>
    public static IEnumerable<MarkNode> LoadFromEmbeddedResource(string name)
    {
        // Uses the first non-dynamic loaded assembly that holds a matching resource; dynamic
        // assemblies are skipped because they cannot list manifest resources.
        var assembly = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .FirstOrDefault(a => a.GetManifestResourceNames().Any(n => n == name || n.EndsWith("." + name)))
            ?? throw new FileNotFoundException($"No embedded resource '{name}'");
        using var reader = AssemblyExt.LoadStreamReaderFromResource(assembly, name);
        return Parse(reader.ReadToEnd()).ToList();
    }

    public static IEnumerable<MarkNode> Parse(string text)
    {
        // Windows line endings are normalized first, and each line is trimmed, so indentation
        // never matters.
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.Trim();
            // A heading marker needs a space after it, so "#Title" is Text. A line of three or
            // more dashes is a Separator, "--" is Text, and "- item" or "* item" is a ListItem.
            if (line.Length == 0)
                yield return new MarkNode(MarkNodeType.Empty, "");
            else if (line.StartsWith("### "))
                yield return new MarkNode(MarkNodeType.H3, line[4..].Trim());
            else if (line.StartsWith("## "))
                yield return new MarkNode(MarkNodeType.H2, line[3..].Trim());
            else if (line.StartsWith("# "))
                yield return new MarkNode(MarkNodeType.H1, line[2..].Trim());
            else if (line.Trim('-').Length == 0 && line.Length >= 3)
                yield return new MarkNode(MarkNodeType.Separator, "");
            else if (line.StartsWith("- ") || line.StartsWith("* "))
                yield return new MarkNode(MarkNodeType.ListItem, line[2..].Trim());
            else
                yield return new MarkNode(MarkNodeType.Text, line);
        }
    }

    /// <summary>Joins consecutive text lines into one paragraph.</summary>
    public static IEnumerable<MarkNode> CoalesceText(IEnumerable<MarkNode> nodes)
    {
        MarkNode? pending = null;
        foreach (var node in nodes)
        {
            if (node.Type == MarkNodeType.Text)
            {
                // Example: Text "a", Text "b", Empty yields Text "a b" and then Empty.
                pending = pending == null ? node : pending with { Content = pending.Content + " " + node.Content };
                continue;
            }
            if (pending != null)
            {
                yield return pending;
                pending = null;
            }
            yield return node;
        }
        // Text left at the end is flushed here.
        if (pending != null)
        {
            yield return pending;
        }
    }
}
