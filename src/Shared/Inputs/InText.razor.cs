/*
 * Text input whose Prompt is sent as a string value, styled as vertically resizable when
 * configured for more than one line.
 */
using System;
using Elnebex.Lib.Meta;
using Elnebex.Lib.Objects.Functions;

namespace Elnebex.Web.Client.Shared.Inputs;

public partial class InText:InBase
{
    public string? Prompt { get; set; }

    protected override void OnInitialized()
    {
        // The "prompt" input starts empty, and QuickFix sends an empty prompt as ".".
        if (UiInput.Id == "prompt") return;
        Prompt = GetActiveDefaultValue();
    }



    public override void GetValue(ElnebexValueMap output)
    {
        output[UiInput.Id] = ElnebexValue.String(QuickFix(Prompt ?? ""));
    }

    private string QuickFix(string v)
    {
        if(UiInput?.Id == "prompt" && v=="") return ".";
        return v;
    }

    public string AdditionalClass
    {
        get
        {
            if (LineCount <= 1) return "";
            return "resizable-vertically"; // mark a css class
        }
    }


    private int LineCount => int.Parse(GetConf("Lines", "1"));
}
