/*
 * Numeric slider input whose value type T must be double or long at runtime. Val is seeded from
 * the active default value and reseeded when a paid-only input's free state flips. Bounds and step
 * are parsed from strings, and GetValue writes Val as an integer or float.
 */
using System;
using System.Globalization;
using Elnebex.Lib.Meta;
using Elnebex.Lib.Objects.Functions;
using MudBlazor;
using Elnebex.Lib.Objects.Functions.Constraints;
using Microsoft.AspNetCore.Components;

namespace Elnebex.Web.Client.Shared.Inputs;


public partial class InSlider<T> : InBase where T : struct, IComparable<T>, System.Numerics.INumber<T>
{

    
    private T Val { get; set; }

    private T GetMin()
    {
        // With no active constraints the null string parses to default(T), so the minimum becomes
        // zero.
        return Parse(GetActiveConstraints()?.GetMinAsString()); 
    }
    
    private T GetMax()
    {
        
        return Parse(GetActiveConstraints()?.GetMaxAsString());
    }

    private T GetStep()
    {
        return Parse(GetConf("Step", "1"));
    }
        

    public override void GetValue(ElnebexValueMap output)
    {
        output[UiInput.Id] = ToElnebexValue();
    }

    /// <summary>
    /// Val is unboxed to its exact type, so an Integer input needs T to be long and a Float input
    /// needs T to be double.
    /// </summary>
    private ElnebexValue ToElnebexValue()
    {
        if (UiInput.Type == ElnebexType.Integer)
        {
            return ElnebexValue.Integer((long)(object)Val!);
        }

        if (UiInput.Type == ElnebexType.Float)
        {
            return ElnebexValue.Float((double)(object)Val!);
        }
        
        throw new NotSupportedException($"InSlider.GetValue() not supported for type {UiInput.Type}");
    }

    

    protected override void OnInitialized()
    {
        ResetDefaultValue();
    }

    private void ResetDefaultValue()
    {
        Val = Parse(GetActiveDefaultValue());
        StateHasChanged();
    }

    private bool? _prevFree = null;
    protected override void OnParametersSet()
    {
        // _prevFree starts null, so the first parameter set of a paid-only input always resets;
        // after that only a change in IsFree does.
        var isNeedToRefresh = UiInput.IsWebPaidOnly() && _prevFree != IsFree;
        if (isNeedToRefresh) ResetDefaultValue();
        _prevFree = IsFree;
    }

    /// <summary>
    /// Bounds are inclusive: with min 1 and max 10, both 1 and 10 pass and 11 fails.
    /// </summary>
    private bool AreConstraintsOk()
    {
        var constraints = GetActiveConstraints();
        if (constraints == null) return true;
        var val = Val;
        var min = Parse(constraints.GetMinAsString());
        var max = Parse(constraints.GetMaxAsString());
        if (val.CompareTo(min) < 0) return false;
        if (val.CompareTo(max) > 0) return false;
        return true;
    }

    /// <summary>
    /// Null or empty input yields default(T), and the invariant culture makes "0.5" read with a dot
    /// in any locale.
    /// </summary>
    private T Parse(string? input)
    {
        if (string.IsNullOrEmpty(input)) return default!;
        if(typeof(T)==typeof(double)) return (T)((object)double.Parse(input!, CultureInfo.InvariantCulture));
        if(typeof(T)==typeof(long)) return (T)((object)long.Parse(input!, CultureInfo.InvariantCulture));
        throw new NotSupportedException(typeof(T).FullName);
    }

    private MudNumericField<T> _numericField;

    /// <summary>
    /// Only steps of exactly "0.1" or "0.01" fix the decimals, so 1.26 with step "0.1" shows "1.3".
    /// </summary>
    private string FormatVal(T val)
    {
        var prefer = GetConf("Step","1");

        switch (prefer)
        {
            case "0.1":
                return ((double)(object)val!).ToString("0.0");
            case "0.01":
                return ((double)(object)val!).ToString("0.00");
        }

        return val.ToString() ?? "";
    }


}
