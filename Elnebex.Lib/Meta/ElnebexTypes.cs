using Elnebex.Lib.Objects.Functions;

namespace Elnebex.Lib.Meta;

/// <summary>How much room a value takes when it is displayed: light values first.</summary>
public enum TypeWeight
{
    Light,
    Heavy,
}

public static class ElnebexTypes
{
    public static TypeWeight GetWeight(ElnebexType type) => type switch
    {
        ElnebexType.Image or ElnebexType.StringList or ElnebexType.IntList => TypeWeight.Heavy,
        _ => TypeWeight.Light,
    };
}
