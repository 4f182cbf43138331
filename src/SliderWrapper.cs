using System;
using System.Windows.Forms;

/// <summary>
/// This class provides synchronization between a TrackBar,
/// an optional Label (has Text property), and an optional 
/// NumericUpDown control (Value property).  It also keeps track
/// of whether the data is to be shown in floating point and whether
/// it is to be shown in hexadecimal format.
///
/// One can configure this class to present a bar and a label or a
/// bar and an up-down-control.
///
/// One can build a panel using these widgets, one can also manipulate
/// the different control's parameters like 
/// maximum and minimum and number of increment steps.  The intent is for
/// code outside this class to be able to adjust and control the trackBar's
/// range when the camera is told a new range requirement.  External code
/// will also have control of the scaling and offset values used to change
/// the track bar's releative values into more precise values.
/// </summary>
public class SliderWrapper
{
    /// <summary>
    /// fired when the value has changed.
    /// </summary>
    public event EventHandler Changed;

    /// <summary>
    /// This constructor for SliderWrapper requires two arguments.  The first
    /// is the TrackBar.  The second is an object, either of type 
    /// System.Windows.Forms.Label or of type 
    /// System.Windows.Forms.NumericUpDown.
    /// </summary>
    /// <param name="barIn"></param>
    /// <param name="buddy"></param>
    public SliderWrapper(TrackBar barIn, object buddy)
    {
        bar = barIn;
        if (buddy is Label)
        {
            // Any buddy that is not a Label goes to UpDown, so an unrelated object leaves both
            // null and UpdateFromBar would then throw.
            lab = buddy as Label;
        } else
        {
            UpDown = buddy as NumericUpDown;
        }
        bar.Scroll += new EventHandler(bar_Scroll);
        Hex = false;
        Float = false;
        Offset = 0;
        // ScaleF is left at zero, so it must be set before Float is used or the up-down handler
        // divides by zero.
        Scale = 1;
    }

    /// <summary>
    /// Get or set the value of the slider, whether or not it is shown in hex or float
    /// at the moment.  The value is always an integer.  The slider control
    /// itself only holds its raw position, so the configured scaling factor
    /// and offset are applied to get the value before returning it.  Setting the
    /// value undoes them to set the track bar position.
    /// </summary>
    public int Value {
        get {
            // Raw position 10 with Scale 5 and Offset 3 gives 53.
            return (bar.Value * Scale + Offset);
        }
        set {
            FromInteger((value - Offset) / Scale);
        }
    }

    /// <summary>
    /// Read the value as a floating point.  There is no way to directly set the value
    /// as a real number.
    /// </summary>
    public double ValueF {
        get {
            // With ScaleF 0.25 and Offset 1, position 10 reads 3.5.
            return
                (double) (bar.Value * ScaleF + Offset);
        }
    }

    /// <summary>
    /// This gets or sets the up-down control to associate with the track bar.
    /// This is optional, the up-down can provide a Value property.  
    /// </summary>
    public NumericUpDown UpDown {
        get {
            return upDown;
        }
        set {
            upDown = value;
            if (upDown != null)
            {
                // Each assignment adds another handler; the previous control keeps its
                // subscription.
                upDown.ValueChanged += new EventHandler(upDown_ValueChanged);
            }
        }
    }

    private void bar_Scroll(Object sender, System.EventArgs e)
    {
        UpdateFromBar();
    }

    private void upDown_ValueChanged(Object sender, System.EventArgs e)
    {
        if (Float)
        {
            // Inverse of ValueF, truncated toward zero; a result outside the bar range makes
            // TrackBar throw.
            bar.Value = (int) ((upDown.Value - Offset) / ScaleF);
        } else
        {
            // Integer division truncates, so 54 with Scale 5 and Offset 3 lands on position 10 and
            // reads back as 53.
            bar.Value = ((int)upDown.Value - Offset) / Scale;
        }
        OnChanged(e);
    }

    protected void OnChanged(System.EventArgs e)
    {
        if (null != Changed)
        {
            Changed.Invoke(this, e);
        }
    }
    /// <summary>
    /// Represent the contents as text.  A text string can be used to 
    /// configure the control as well.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        if (Hex)
        {
            // At least four hex digits, so 26 shows as 0x001A.
            return "0x" + this.Value.ToString("X4");
        }
        else if (Float)
        {
            return this.ValueF.ToString("0.0#");
        }
        else
        {
            return (Value.ToString());  
        }
    }

    /// <summary>
    /// Trigger the update of the controls from the trackbar.
    /// This will only happen normally during a scroll.
    /// This brings the value of the trackbar into the other widgets.
    /// </summary>
    public void UpdateFromBar()
    {
        if (upDown != null)
        {
            if (Float)
            {
                // Setting the up-down raises ValueChanged, which writes the bar back and raises
                // Changed, so a scroll reports through that path.
                upDown.Value = (decimal) ValueF;
            }
            else
            {
                upDown.Value = Value;
            }
        }
        else
        {
            lab.Text = ToString();
            OnChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Set the integer value of the control in terms of the trackbar.
    /// </summary>
    /// <param name="i"></param>
    public void FromInteger(int i)
    {
        // i is a raw bar position, not a scaled value; outside Minimum to Maximum TrackBar throws.
        bar.Value = i;
        UpdateFromBar();
    }

    private TrackBar bar;
    private Label lab;
    private NumericUpDown upDown;

    /// <summary>
    /// false if the value is to be shown in decimal
    /// </summary>
    public bool Hex;

    /// <summary>
    /// true if the value is to be shown in real
    /// </summary>
    public bool Float;

    /// <summary>
    /// Generally 0, but could be used to offset scale, to make the
    /// value something other than 0 based.
    /// </summary>
    public int Offset;

    /// <summary>
    /// not normally used, but this allows for the value of the TrackBar to
    /// be scaled by a conversion value.
    /// </summary>
    public int Scale;

    /// <summary>
    /// Used in floating point.  Applied as if Scale but in floating point.
    /// </summary>
    public decimal ScaleF;

    /// <summary>
    /// Allow for directly specifying the value as a string.
    /// Deduce the type from the prefix of the string.
    /// </summary>
    /// <param name="s"></param>
    public void FromString(string s)
    {
        bool didHex = Hex;

        // Only a lowercase prefix is recognised; without a prefix the current Hex setting chooses
        // the base.
        if (s.StartsWith("0x"))
        {
            didHex = true;
            s = s.Substring(2, s.Length - 2);
        }

        // Throws FormatException or OverflowException on bad or too-large text.
        int i = System.Convert.ToInt32(s.Trim(), didHex ? 16 : 10);
        // The Value setter undoes Offset and Scale: "0x35" with Scale 5 and Offset 3 sets
        // position 10.
        this.Value = i;
    }
}
