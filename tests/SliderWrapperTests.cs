/*
 * Checks SliderWrapper, which pairs a TrackBar with a Label or a NumericUpDown: a change on either
 * side reaches the other and raises Changed, and the shown text follows the Hex and Float modes
 * and the offset and scale settings.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class SliderWrapperTests
{
    [Fact]
    public void Text_ShowsDecimalHexOrFloat_AndFromStringUndoesOffsetAndScale()
    {
        TrackBar bar = new TrackBar { Maximum = 100 };
        Label label = new Label();
        SliderWrapper slider = new SliderWrapper(bar, label);
        int changes = 0;
        slider.Changed += (s, e) => changes++;
        bar.Value = 20;
        // Setting Value alone does not raise the TrackBar's Scroll event, so the protected
        // OnScroll is invoked to act as a user drag, and Changed counts it once.
        typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
        Assert.Equal("20", label.Text);
        Assert.Equal(1, changes);

        slider.Offset = 3;
        slider.Scale = 5;
        slider.FromString("0x35");
        Assert.Equal(53, slider.Value);
        Assert.Equal("53", label.Text);

        slider.Hex = true;
        slider.FromString("2B");
        // In hex mode the text is 0x with four digits, so 2B reads back as 0x002B.
        Assert.Equal("0x002B", slider.ToString());

        slider.Hex = false;
        slider.Float = true;
        slider.ScaleF = 0.25m;
        slider.Offset = 1;
        slider.Value = 51;
        Assert.Equal("3.5", label.Text);
    }

    [Fact]
    public void FloatUpDown_WritesTheBarBackAndRaisesChanged()
    {
        TrackBar bar = new TrackBar { Minimum = 5, Maximum = 20 };
        NumericUpDown upDown = new NumericUpDown { DecimalPlaces = 1, Minimum = 0.5m, Maximum = 2.0m };
        SliderWrapper slider = new SliderWrapper(bar, upDown) { Float = true, ScaleF = 0.1m };
        int changes = 0;
        slider.Changed += (s, e) => changes++;
        upDown.Value = 1.7m;
        // With ScaleF 0.1 the up-down's 1.7 lands on the bar as 17, and in the other direction the
        // bar's 12 shows as 1.2.
        Assert.Equal(17, bar.Value);
        Assert.Equal(1, changes);

        slider.Value = 12;
        Assert.Equal(1.2m, upDown.Value);
        Assert.Equal(2, changes);
    }
}
