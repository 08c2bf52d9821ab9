/*
 * Lets the user set an output width and height either with a slider over a fixed resolution table
 * or with raw pixel values. GetValue writes both, clamped to configured limits, into a value map.
 * OnInitialized reads min, max, multiplier, showRaw and the default from the input config, scales
 * the table by the multiplier and puts the slider at the middle entry. Setting Index copies that
 * entry into the shared width and height fields and shows the slider thumb. A raw edit hides the
 * thumb until the slider is clicked again.
 */
using System;
using System.Globalization;
using Elnebex.Lib;
using Elnebex.Lib.Objects;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Lib.Types;
using MudBlazor;

namespace Elnebex.Web.Client.Shared.Inputs;

public partial class InAspectRatio : InBase
{
    // Which pixel count is the default?
    private int DefaultPixels;

    /// <summary>
    /// Bounds from the "min" and "max" config keys, applied to raw edits and to GetValue output,
    /// and shown in the range error text.
    /// </summary>
    private int MinPixels;
    private int MaxPixels;
    /// <summary>
    /// bool.Parse accepts only "true" or "false" (any case); any other config value throws
    /// FormatException.
    /// </summary>
    private bool ShowRaw;

    // Valid resolutions, from portrait to landscape
    public Vec2Int[] ValidResolutions;

    // Index into the valid resolutions array
    private int?    _index;
    private int     _width;
    private int     _height;
    /// <summary>
    /// False after a raw edit, marking that the current size may not match any slider entry.
    /// </summary>
    private bool    _thumbVisible = true;

    //==========================================================================

    public int? Index
    {
        get => _index;
        set
        {
            // A refresh also happens when the index is unchanged but raw edits moved the size away
            // from its entry. A null index leaves width and height as they are.
            bool update = (value != _index);
            _index = value;
            if (value != null)
            {
                // The index must lie in 0..ValidResolutions.Length-1, otherwise this throws
                // IndexOutOfRangeException.
                var vec = ValidResolutions[value.Value];
                update |= (_width != vec.X) || (_height != vec.Y);
                _width = vec.X;
                _height = vec.Y;
            }
            if (update)
            {
                _thumbVisible = true;
                StateHasChanged();
            }
        }
    }

    //==========================================================================

    private string GetThumbStateClass()
    {
        if (!_thumbVisible)
        {
            return "slider-thumb-hidden";
        }

        return "";
    }

    private void OnSliderClick()
    {
        if (!_thumbVisible)
        {
            _thumbVisible = true;
            StateHasChanged();
        }
    }

    //==========================================================================

    protected override void OnInitialized()
    {
        // Invariant culture lets "0.5" parse the same in every locale.
        double multiplier = double.Parse(UiInput.Conf["multiplier"], CultureInfo.InvariantCulture);
        var resolutions = FluxResolutions;

        MinPixels   = int.Parse(UiInput.Conf["min"]);
        MaxPixels   = int.Parse(UiInput.Conf["max"]);
        DefaultPixels = int.Parse(UiInput.Default);
        ShowRaw     = bool.Parse(UiInput.Conf["showRaw"]);
        
        ValidResolutions = new Vec2Int[resolutions.Length];
        for (int i=0; i < resolutions.Length; ++i)
        {
            // Example: with multiplier 0.5, (774, 1355) becomes (387, 678), because Math.Round
            // rounds 677.5 to the even value.
            var res = resolutions.Span[i];
            ValidResolutions[i] = new Vec2Int(
                (int)Math.Round(res.X * multiplier),
                (int)Math.Round(res.Y * multiplier));
        }

        Marks = GenerateMarks(ValidResolutions.Length);
        Index = ValidResolutions.Length / 2;
        // This overrides the size that Index just copied. The initial output is therefore
        // DefaultPixels square, and the thumb still shows the middle entry.
        _width =
        _height = DefaultPixels;
    }

    //==========================================================================

    protected override void OnParametersSet()
    {
    }

    //==========================================================================

    public override void GetValue(ElnebexValueMap output)
    {
        // Slider values are copied unclamped, so clamping happens here. For example, with max 1024
        // and index 0 at multiplier 1, the height 1355 is output as 1024.
        output["width"] = ElnebexValue.Integer(ClampPixels(_width));
        output["height"] = ElnebexValue.Integer(ClampPixels(_height));
    }

    private int ClampPixels(int pixels)
    {
        // Math.Clamp throws ArgumentException if MinPixels exceeds MaxPixels.
        return Math.Clamp(pixels, MinPixels, MaxPixels);
    }

    private bool IsInRange(int pixels)
    {
        return (pixels >= MinPixels) && (pixels <= MaxPixels);
    }

    private bool IsNotInRange(int pixels)
    {
        return !IsInRange(pixels);
    }

    //==========================================================================

    private static ReadOnlyMemory<Vec2Int> Sd1Resolutions = new Vec2Int[]
    {
        new Vec2Int(384, 704),
        new Vec2Int(384, 640),
        new Vec2Int(448, 576),
        new Vec2Int(512, 512),
        new Vec2Int(576, 448),
        new Vec2Int(640, 384),
        new Vec2Int(704, 384),
    };

    private static ReadOnlyMemory<Vec2Int> SdxlResolutions = new Vec2Int[]
    {
        new Vec2Int(768, 1344),
        new Vec2Int(832, 1216),
        new Vec2Int(896, 1152),
        new Vec2Int(1024, 1024),
        new Vec2Int(1152, 896),
        new Vec2Int(1216, 832),
        new Vec2Int(1344, 768),
    };

    private static ReadOnlyMemory<Vec2Int> FluxResolutions = new Vec2Int[]
    {
        new Vec2Int(774, 1355),
        new Vec2Int(847, 1238),
        new Vec2Int(904, 1162),
        new Vec2Int(1024, 1024),
        new Vec2Int(1162, 904),
        new Vec2Int(1238, 847),
        new Vec2Int(1355, 774),
    };

    //==========================================================================

    // Slider tick marks for each of the resolutions
    public string[] Marks;

    /// <summary>
    /// Only the first, middle and last entries get labels and the rest stay null. With 7 entries
    /// these are 0, 3 and 6; with one entry "Landscape" overwrites the others.
    /// </summary>
    private string[] GenerateMarks(int len)
    {
        string[] ret = new string[len];

        // Portrait
        ret[0] = "Portrait";

        // Square
        ret[len/2] = "Square";

        // Landscape
        ret[len-1] = "Landscape";

        return ret;
    }

    private string GetStyleAspect()
    {
        return "";
    }

    private string GetStyleRaw()
    {
        return "";
    }

    public int RawWidth
    {
        get => _width;
        set
        {
            // An out-of-range entry is stored as the nearest bound; with max 1024, an input of
            // 2000 becomes 1024. An unchanged value causes no re-render.
            value = ClampPixels(value);
            if (value != _width)
            {
                _width = value;
                _thumbVisible = false;
                StateHasChanged();
            }
        }
    }

    public int RawHeight
    {
        get => _height;
        set
        {
            value = ClampPixels(value);
            if (value != _height)
            {
                _height = value;
                _thumbVisible = false;
                StateHasChanged();
            }
        }
    }
    //==========================================================================

    // Get the closest index to the current raw aspect ratio
    private int FindNearestIndex()
    {
        Vec2Int pix = new Vec2Int(_width, _height);
        double aspectRat = (double)pix.X / pix.Y;

        double minDist = double.PositiveInfinity;
        int minIdx = 0;
        for (int i=0; i < ValidResolutions.Length; ++i)
        {
            var res = ValidResolutions[i];
            // The squared difference of width/height ratios is compared. Ties keep the earlier
            // index because of the strict less-than. A raw 1000x500 (ratio 2.0) maps to the last
            // entry, whose ratio is about 1.75.
            var dist = (double)res.X/res.Y - aspectRat;

            dist *= dist;
            if (dist < minDist)
            {
                minDist = dist;
                minIdx = i;
            }
        }
        return minIdx;
    }

    //==========================================================================

    private string ErrorRangeText
    {
        get
        {
            return $"Must be between {MinPixels} and {MaxPixels} pixels";
        }
    }

    private bool GetRawDisabled()
    {
        // Raw entry is disabled whenever the inherited IsFree flag is true.
        return IsFree;
    }
}
