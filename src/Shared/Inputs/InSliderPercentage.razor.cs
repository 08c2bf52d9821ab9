/*
 * Edits a fraction as a percent. The default value, bounds and step are multiplied by 100 for
 * display, and GetValue divides by 100 again, so a default of "0.25" shows 25 and is sent back as
 * 0.25.
 */
using System.Globalization;
using Elnebex.Lib.Meta;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Lib.Objects.Functions.Constraints;
using MudBlazor;

namespace Elnebex.Web.Client.Shared.Inputs;


public partial class InSliderPercentage : InBase
{

    
    private double _val { get; set; }

    private double GetMin()
    {
        var constraints = GetActiveConstraints();
        // Missing constraints or range give 0 here and 100 in GetMax.
        return (constraints?.Get<ConstraintFloatRange>()?.MinValue) * 100 ?? 0;
    }
    
    private double GetMax()
    {
        var constraints = GetActiveConstraints();
        return (constraints?.Get<ConstraintFloatRange>()?.MaxValue)*100 ?? 100;
    }

    private double GetStep()
    {
        // The default step "0.01" becomes 1 percent.
        return Parse(GetConf("Step", "0.01")) * 100;
    }
        

    public override void GetValue(ElnebexValueMap output)
    {
        output[UiInput.Id] = ElnebexValue.Float(_val/100);
    }

    protected override void OnInitialized()
    {
        _val = Parse(GetActiveDefaultValue()) * 100;
    }

    private double Parse(string? input)
    {
        if (string.IsNullOrEmpty(input)) return 0;
        return double.Parse(input, CultureInfo.InvariantCulture);
    }

    private MudNumericField<double> _numericField;



}
