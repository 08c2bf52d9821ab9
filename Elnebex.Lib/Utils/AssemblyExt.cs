using System.Reflection;

namespace Elnebex.Utils;

public static class AssemblyExt
{
    /// <summary>Opens the embedded resource of the assembly whose name ends with the given name.</summary>
    public static StreamReader LoadStreamReaderFromResource(Assembly assembly, string name)
    {
        var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n == name || n.EndsWith("." + name))
                       ?? throw new FileNotFoundException($"No embedded resource '{name}' in {assembly.GetName().Name}");
        return new StreamReader(assembly.GetManifestResourceStream(resource)!);
    }
}
