/*
 * A Windows Forms viewer that shows live video from a Camera in a picture box and lets the user
 * adjust gain, brightness, contrast, gamma, shutter, mirror, flip, resolution and region of
 * interest. The constructor pairs each trackbar with a numeric box, copies the camera's value
 * ranges onto them and builds lookup tables between shutter divisors and combobox indices. The
 * Start button calls GoGraph, which opens the selected camera, registers the frame callback, syncs
 * settings, installs the form as a message filter and starts continuous capture. StopGraph undoes
 * those steps. The shared Opened flag gates every handler that writes to the camera, and a timer
 * either shows frame statistics or re-enumerates cameras.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

using Videology;

public class WrapperTest : System.Windows.Forms.Form, System.Windows.Forms.IMessageFilter
{
    /// <summary>
    /// Compared against WParam of Camera.WM_FGEVENTS messages in PreFilterMessage; a match stops
    /// the video.
    /// </summary>
    private const int EC_DEVICE_LOST = 31;

    private SliderWrapper slGain;
    private SliderWrapper slContrast;
    private SliderWrapper slBrightness;
    private SliderWrapper slGamma;
    private SliderWrapper slXOffset;
    private SliderWrapper slYOffset;
    private SliderWrapper slROIWidth;
    private SliderWrapper slROIHeight;

    /// <summary>
    /// True from a successful cw.Open in GoGraph until StopGraph; control handlers write to the
    /// camera only while it is set.
    /// </summary>
    bool Opened;
    /// <summary>
    /// Set for the whole constructor so that cboResolution_SelectedIndexChanged ignores the
    /// SelectedIndex assignment made there.
    /// </summary>
    bool Initializing;

    /// <summary>
    /// Current frame size: starts as the picture box's client area and is replaced by the parsed
    /// resolution; ROI limits and clipping use it.
    /// </summary>
    System.Drawing.Size FrameSize;

    Camera cw;

    /// <summary>
    /// Frames counts Callback calls since the last GoGraph reset; Snaps numbers snapshot files and
    /// restarts at 0 only when the program starts.
    /// </summary>
    int Frames;
    int Snaps;
    private System.Windows.Forms.ComboBox cboShutter;
    private System.Windows.Forms.Label label2;
    /// <summary>
    /// On the first GoGraph the camera's current values are read into the sliders; on later starts
    /// the slider values are written to the camera.
    /// </summary>
    bool FirstStart = true;

    int[] SpeedFromIndex; // Mapping of shutter speed to combobox item by index.

    private System.Windows.Forms.Label label10;

    /// <summary>
    /// Inverse of SpeedFromIndex, from rounded divisor to combobox index; looking up a divisor not
    /// in the list throws KeyNotFoundException.
    /// </summary>
    Dictionary<int, int> IndexFromSpeed;

    private System.Windows.Forms.Button btnResetPix;
    private System.Windows.Forms.Label labVerDriver;
    private System.Windows.Forms.Label labVerPlugin;
    private System.Windows.Forms.ListBox lbCameras;
    private System.Windows.Forms.Label labFrameRate;
    private System.Windows.Forms.Button btnSnapshot;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Timer timer1;
    private System.Windows.Forms.Label labFrameCount;
    private System.Windows.Forms.CheckBox chkMirror;
    private System.Windows.Forms.ComboBox cboResolution;
    private System.Windows.Forms.TrackBar trkYOffset;
    private System.Windows.Forms.TrackBar trkWidth;
    private System.Windows.Forms.TrackBar trkHeight;
    private System.Windows.Forms.CheckBox chkFlip;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.Button btnROIApply;
    private System.Windows.Forms.Button btnROIReset;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.NumericUpDown updGain;
    private System.Windows.Forms.NumericUpDown updBrightness;
    private System.Windows.Forms.NumericUpDown updContrast;
    private System.Windows.Forms.NumericUpDown updGamma;
    private System.Windows.Forms.PictureBox picVideo;
    private System.Windows.Forms.TrackBar trkXOffset;
    private System.Windows.Forms.TrackBar trkGain;
    private System.Windows.Forms.TrackBar trkBrightness;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Button btnStartStop;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.TrackBar trkContrast;
    private System.Windows.Forms.TrackBar trkGamma;
    private System.Windows.Forms.NumericUpDown updROIHeight;
    private System.Windows.Forms.NumericUpDown updROIWidth;
    private System.Windows.Forms.NumericUpDown updYOffset;
    private System.Windows.Forms.NumericUpDown updXOffset;

    public WrapperTest()
    {
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();

        Initializing = true;

        Opened = false;
        FirstStart = true;

        ptOriginal = new Point();
        ptLast = new Point();
        bHaveMouse = false;

        // The designer makes picVideo 642x482 with a single-pixel border, so the client area is
        // 640x480.
        FrameSize = picVideo.ClientSize;

        slGain = new SliderWrapper(this.trkGain, this.updGain);
        slGain.Changed += new System.EventHandler(this.slGain_Changed);
        // Changed handlers are attached before the value is set; while Opened is false they only
        // return.
        slGain.Value = 0;

        slContrast = new SliderWrapper(this.trkContrast, this.updContrast);
        slContrast.Changed += new System.EventHandler(this.slContrast_Changed);
        slContrast.Value = 0;

        slBrightness = new SliderWrapper(this.trkBrightness, this.updBrightness);
        slBrightness.Changed += new System.EventHandler(this.slBrightness_Changed);
        slBrightness.Value = 0;

        slGamma = new SliderWrapper(this.trkGamma, this.updGamma);
        slGamma.Changed += new System.EventHandler(this.slGamma_Changed);
        // The trackbar holds gamma in integer tenths and the numeric box holds the decimal value,
        // so Value 10 stands for 1.0.
        slGamma.Float = true;
        slGamma.ScaleF = 0.1m;
        slGamma.Value = 10;

        slXOffset = new SliderWrapper(this.trkXOffset, this.updXOffset );
        // For the four ROI pairs the value is set before TweakROI is attached, so these
        // assignments do not try to apply an ROI.
        slXOffset.Value = 0;
        slXOffset.Changed += new System.EventHandler(this.TweakROI);

        slYOffset = new SliderWrapper(this.trkYOffset, this.updYOffset );
        slYOffset.Value = 0;
        slYOffset.Changed += new System.EventHandler(this.TweakROI);

        slROIWidth = new SliderWrapper(this.trkWidth, this.updROIWidth );
        slROIWidth.Value = this.FrameSize.Width;
        slROIWidth.Changed += new System.EventHandler(this.TweakROI);

        slROIHeight = new SliderWrapper(this.trkHeight, this.updROIHeight );
        slROIHeight.Value = this.FrameSize.Height;
        slROIHeight.Changed += new System.EventHandler(this.TweakROI);

        // FindString matches by prefix: a width of 640 selects "640x480", the first item starting
        // with "640", and because Initializing is set the handler returns.
        cboResolution.SelectedIndex = cboResolution.FindString(FrameSize.Width.ToString());

        cw = new Camera();

        // Fills the camera list and enables Start only if at least one camera is found.
        CheckCount();

        // Setup control limits
        {
            // Both controls of a pair get the same limits so the wrapper can keep them in step.
            Videology.Range r = cw.GainRange;
            trkGain.Minimum = r.Lower;
            updGain.Minimum = r.Lower;
            trkGain.Maximum = r.Upper;
            updGain.Maximum = r.Upper;
        }

        {
            Videology.Range r = cw.BrightnessRange;
            trkBrightness.Minimum = r.Lower;
            updBrightness.Minimum = r.Lower;
            trkBrightness.Maximum = r.Upper;
            updBrightness.Maximum = r.Upper;
        }

        {
            Videology.RangeF r = cw.GammaRange;
            // The trackbar range is in tenths and the cast truncates: a lower bound of 0.5 gives a
            // minimum of 5.
            trkGamma.Minimum = (int)(r.Lower*10);
            updGamma.Minimum = (decimal)r.Lower;
            trkGamma.Maximum = (int)(r.Upper*10);
            updGamma.Maximum = (decimal)r.Upper;
        }

        {
            Videology.Range r = cw.ContrastRange;
            trkContrast.Minimum = r.Lower;
            updContrast.Minimum = r.Lower;
            trkContrast.Maximum = r.Upper;
            updContrast.Maximum = r.Upper;
        }

        // A fixed culture makes "7.5" parse with a dot whatever the user's locale.
        System.Globalization.CultureInfo myCulture = new System.Globalization.CultureInfo("en-US");

        SpeedFromIndex = new int[ cboShutter.Items.Count ];
        IndexFromSpeed = new Dictionary<int,int>();

        int index = 0;
        foreach( object o in this.cboShutter.Items )
        {
            // Display strings are of the form "1/n", strip that off to get the divisor.
            string s = o.ToString().Substring(2);
            // Adds 0.5 and truncates: "7.5" becomes 8.0 and then 8, so that entry is stored as
            // divisor 8, while "15" stays 15.
            int divisor = (int)(decimal.Parse( s, myCulture ) + 0.5m);

            SpeedFromIndex[index] = divisor;
            IndexFromSpeed[divisor] = index;
            index++;
        }

        // Cleared only after the lookup tables exist; from here on resolution changes take effect.
        Initializing = false;

        // The designer interval is 2000 ms, so while closed the timer polls for cameras every two
        // seconds.
        this.timer1.Start();

        this.ReadVersions();
    }

    /// <summary>
    /// Builds both paths under the system directory; a missing file shows "--.--.--" instead of a
    /// version.
    /// </summary>
    public void ReadVersions()
    {
        string sDriverFile = System.Environment.SystemDirectory + "\\" +
                             "Drivers\\Vidousb.sys";
        string sPluginFile = System.Environment.SystemDirectory + "\\" +
                             "VideologyPlugin.ax";

        this.labVerDriver.Text = "Driver version: " + GetFileVersion(sDriverFile);
        this.labVerPlugin.Text = "Plugin version: " + GetFileVersion(sPluginFile);

    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
        if( disposing )
        {
            if (components != null) 
            {
                components.Dispose();
            }
        }
        base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.timer1 = new System.Windows.Forms.Timer(this.components);
        this.picVideo = new System.Windows.Forms.PictureBox();
        this.trkXOffset = new System.Windows.Forms.TrackBar();
        this.trkGain = new System.Windows.Forms.TrackBar();
        this.trkBrightness = new System.Windows.Forms.TrackBar();
        this.label4 = new System.Windows.Forms.Label();
        this.label5 = new System.Windows.Forms.Label();
        this.btnStartStop = new System.Windows.Forms.Button();
        this.label6 = new System.Windows.Forms.Label();
        this.label7 = new System.Windows.Forms.Label();
        this.trkContrast = new System.Windows.Forms.TrackBar();
        this.trkGamma = new System.Windows.Forms.TrackBar();
        this.labFrameCount = new System.Windows.Forms.Label();
        this.chkMirror = new System.Windows.Forms.CheckBox();
        this.cboResolution = new System.Windows.Forms.ComboBox();
        this.trkYOffset = new System.Windows.Forms.TrackBar();
        this.trkWidth = new System.Windows.Forms.TrackBar();
        this.trkHeight = new System.Windows.Forms.TrackBar();
        this.chkFlip = new System.Windows.Forms.CheckBox();
        this.label1 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.label8 = new System.Windows.Forms.Label();
        this.label9 = new System.Windows.Forms.Label();
        this.btnROIApply = new System.Windows.Forms.Button();
        this.btnROIReset = new System.Windows.Forms.Button();
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.updROIHeight = new System.Windows.Forms.NumericUpDown();
        this.updROIWidth = new System.Windows.Forms.NumericUpDown();
        this.updYOffset = new System.Windows.Forms.NumericUpDown();
        this.updXOffset = new System.Windows.Forms.NumericUpDown();
        this.updGain = new System.Windows.Forms.NumericUpDown();
        this.updBrightness = new System.Windows.Forms.NumericUpDown();
        this.updContrast = new System.Windows.Forms.NumericUpDown();
        this.updGamma = new System.Windows.Forms.NumericUpDown();
        this.cboShutter = new System.Windows.Forms.ComboBox();
        this.label2 = new System.Windows.Forms.Label();
        this.label10 = new System.Windows.Forms.Label();
        this.btnResetPix = new System.Windows.Forms.Button();
        this.labVerDriver = new System.Windows.Forms.Label();
        this.labVerPlugin = new System.Windows.Forms.Label();
        this.lbCameras = new System.Windows.Forms.ListBox();
        this.labFrameRate = new System.Windows.Forms.Label();
        this.btnSnapshot = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.picVideo)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkXOffset)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkGain)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkBrightness)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkContrast)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkGamma)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkYOffset)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkWidth)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkHeight)).BeginInit();
        this.groupBox1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.updROIHeight)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.updROIWidth)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.updYOffset)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.updXOffset)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.updGain)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.updBrightness)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.updContrast)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.updGamma)).BeginInit();
        this.SuspendLayout();
        // 
        // timer1
        // 
        this.timer1.Interval = 2000;
        this.timer1.Tick += new System.EventHandler(this.OnTick);
        // 
        // picVideo
        // 
        this.picVideo.BackColor = System.Drawing.SystemColors.Window;
        this.picVideo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.picVideo.Location = new System.Drawing.Point(182, 115);
        this.picVideo.Name = "picVideo";
        this.picVideo.Size = new System.Drawing.Size(642, 482);
        this.picVideo.TabIndex = 0;
        this.picVideo.TabStop = false;
        this.picVideo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picVideo_MouseMove);
        this.picVideo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picVideo_MouseDown);
        this.picVideo.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picVideo_MouseUp);
        // 
        // trkXOffset
        // 
        this.trkXOffset.AutoSize = false;
        this.trkXOffset.LargeChange = 32;
        this.trkXOffset.Location = new System.Drawing.Point(6, 19);
        this.trkXOffset.Maximum = 636;
        this.trkXOffset.Name = "trkXOffset";
        this.trkXOffset.Size = new System.Drawing.Size(104, 27);
        this.trkXOffset.SmallChange = 4;
        this.trkXOffset.TabIndex = 1;
        this.trkXOffset.TickStyle = System.Windows.Forms.TickStyle.None;
        // 
        // trkGain
        // 
        this.trkGain.AutoSize = false;
        this.trkGain.Location = new System.Drawing.Point(182, 9);
        this.trkGain.Name = "trkGain";
        this.trkGain.Size = new System.Drawing.Size(150, 27);
        this.trkGain.TabIndex = 3;
        this.trkGain.TickStyle = System.Windows.Forms.TickStyle.None;
        // 
        // trkBrightness
        // 
        this.trkBrightness.AutoSize = false;
        this.trkBrightness.Location = new System.Drawing.Point(182, 52);
        this.trkBrightness.Name = "trkBrightness";
        this.trkBrightness.Size = new System.Drawing.Size(150, 27);
        this.trkBrightness.TabIndex = 5;
        this.trkBrightness.TickStyle = System.Windows.Forms.TickStyle.None;
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.Location = new System.Drawing.Point(192, 36);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(29, 13);
        this.label4.TabIndex = 7;
        this.label4.Text = "Gain";
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new System.Drawing.Point(192, 82);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(56, 13);
        this.label5.TabIndex = 8;
        this.label5.Text = "Brightness";
        // 
        // btnStartStop
        // 
        this.btnStartStop.Location = new System.Drawing.Point(459, 59);
        this.btnStartStop.Name = "btnStartStop";
        this.btnStartStop.Size = new System.Drawing.Size(89, 23);
        this.btnStartStop.TabIndex = 9;
        this.btnStartStop.Text = "Start";
        this.btnStartStop.UseVisualStyleBackColor = true;
        this.btnStartStop.Click += new System.EventHandler(this.btnStartStop_Click);
        // 
        // label6
        // 
        this.label6.AutoSize = true;
        this.label6.Location = new System.Drawing.Point(612, 84);
        this.label6.Name = "label6";
        this.label6.Size = new System.Drawing.Size(46, 13);
        this.label6.TabIndex = 15;
        this.label6.Text = "Contrast";
        // 
        // label7
        // 
        this.label7.AutoSize = true;
        this.label7.Location = new System.Drawing.Point(612, 38);
        this.label7.Name = "label7";
        this.label7.Size = new System.Drawing.Size(43, 13);
        this.label7.TabIndex = 14;
        this.label7.Text = "Gamma";
        // 
        // trkContrast
        // 
        this.trkContrast.AutoSize = false;
        this.trkContrast.Location = new System.Drawing.Point(602, 54);
        this.trkContrast.Name = "trkContrast";
        this.trkContrast.Size = new System.Drawing.Size(150, 27);
        this.trkContrast.TabIndex = 12;
        this.trkContrast.TickStyle = System.Windows.Forms.TickStyle.None;
        // 
        // trkGamma
        // 
        this.trkGamma.AutoSize = false;
        this.trkGamma.Location = new System.Drawing.Point(602, 11);
        this.trkGamma.Name = "trkGamma";
        this.trkGamma.Size = new System.Drawing.Size(150, 27);
        this.trkGamma.TabIndex = 10;
        this.trkGamma.TickStyle = System.Windows.Forms.TickStyle.None;
        // 
        // labFrameCount
        // 
        this.labFrameCount.AutoSize = true;
        this.labFrameCount.Location = new System.Drawing.Point(411, 89);
        this.labFrameCount.Name = "labFrameCount";
        this.labFrameCount.Size = new System.Drawing.Size(53, 13);
        this.labFrameCount.TabIndex = 16;
        this.labFrameCount.Text = "Frames: 0";
        // 
        // chkMirror
        // 
        this.chkMirror.AutoSize = true;
        this.chkMirror.Location = new System.Drawing.Point(17, 162);
        this.chkMirror.Name = "chkMirror";
        this.chkMirror.Size = new System.Drawing.Size(84, 17);
        this.chkMirror.TabIndex = 18;
        this.chkMirror.Text = "Mirror Image";
        this.chkMirror.UseVisualStyleBackColor = true;
        this.chkMirror.CheckedChanged += new System.EventHandler(this.chkMirror_CheckedChanged);
        // 
        // cboResolution
        // 
        this.cboResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboResolution.FormattingEnabled = true;
        this.cboResolution.Items.AddRange(new object[] {
            "1280x1024",
            "1024x768",
            "800x600",
            "640x480",
            "640x512",
            "320x240"});
        this.cboResolution.Location = new System.Drawing.Point(17, 29);
        this.cboResolution.Name = "cboResolution";
        this.cboResolution.Size = new System.Drawing.Size(121, 21);
        this.cboResolution.TabIndex = 20;
        this.cboResolution.SelectedIndexChanged += new System.EventHandler(this.cboResolution_SelectedIndexChanged);
        // 
        // trkYOffset
        // 
        this.trkYOffset.AutoSize = false;
        this.trkYOffset.LargeChange = 32;
        this.trkYOffset.Location = new System.Drawing.Point(6, 76);
        this.trkYOffset.Maximum = 476;
        this.trkYOffset.Name = "trkYOffset";
        this.trkYOffset.Size = new System.Drawing.Size(104, 27);
        this.trkYOffset.SmallChange = 4;
        this.trkYOffset.TabIndex = 21;
        this.trkYOffset.TickStyle = System.Windows.Forms.TickStyle.None;
        // 
        // trkWidth
        // 
        this.trkWidth.AutoSize = false;
        this.trkWidth.Location = new System.Drawing.Point(6, 134);
        this.trkWidth.Maximum = 640;
        this.trkWidth.Minimum = 4;
        this.trkWidth.Name = "trkWidth";
        this.trkWidth.Size = new System.Drawing.Size(104, 27);
        this.trkWidth.SmallChange = 4;
        this.trkWidth.TabIndex = 23;
        this.trkWidth.TickStyle = System.Windows.Forms.TickStyle.None;
        this.trkWidth.Value = 640;
        // 
        // trkHeight
        // 
        this.trkHeight.AutoSize = false;
        this.trkHeight.Location = new System.Drawing.Point(6, 192);
        this.trkHeight.Maximum = 480;
        this.trkHeight.Minimum = 4;
        this.trkHeight.Name = "trkHeight";
        this.trkHeight.Size = new System.Drawing.Size(104, 27);
        this.trkHeight.SmallChange = 4;
        this.trkHeight.TabIndex = 25;
        this.trkHeight.TickStyle = System.Windows.Forms.TickStyle.None;
        this.trkHeight.Value = 480;
        // 
        // chkFlip
        // 
        this.chkFlip.AutoSize = true;
        this.chkFlip.Location = new System.Drawing.Point(17, 185);
        this.chkFlip.Name = "chkFlip";
        this.chkFlip.Size = new System.Drawing.Size(74, 17);
        this.chkFlip.TabIndex = 27;
        this.chkFlip.Text = "Flip Image";
        this.chkFlip.UseVisualStyleBackColor = true;
        this.chkFlip.CheckedChanged += new System.EventHandler(this.chkFlip_CheckedChanged);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(37, 49);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(45, 13);
        this.label1.TabIndex = 28;
        this.label1.Text = "X Offset";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(37, 106);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(45, 13);
        this.label3.TabIndex = 29;
        this.label3.Text = "Y Offset";
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.Location = new System.Drawing.Point(39, 164);
        this.label8.Name = "label8";
        this.label8.Size = new System.Drawing.Size(35, 13);
        this.label8.TabIndex = 30;
        this.label8.Text = "Width";
        // 
        // label9
        // 
        this.label9.AutoSize = true;
        this.label9.Location = new System.Drawing.Point(39, 222);
        this.label9.Name = "label9";
        this.label9.Size = new System.Drawing.Size(38, 13);
        this.label9.TabIndex = 31;
        this.label9.Text = "Height";
        // 
        // btnROIApply
        // 
        this.btnROIApply.Location = new System.Drawing.Point(40, 272);
        this.btnROIApply.Name = "btnROIApply";
        this.btnROIApply.Size = new System.Drawing.Size(92, 23);
        this.btnROIApply.TabIndex = 32;
        this.btnROIApply.Text = "Apply";
        this.btnROIApply.UseVisualStyleBackColor = true;
        this.btnROIApply.Click += new System.EventHandler(this.btnROIApply_Click);
        // 
        // btnROIReset
        // 
        this.btnROIReset.Location = new System.Drawing.Point(40, 301);
        this.btnROIReset.Name = "btnROIReset";
        this.btnROIReset.Size = new System.Drawing.Size(92, 23);
        this.btnROIReset.TabIndex = 33;
        this.btnROIReset.Text = "Reset to 100%";
        this.btnROIReset.UseVisualStyleBackColor = true;
        this.btnROIReset.Click += new System.EventHandler(this.btnROIReset_Click);
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.updROIHeight);
        this.groupBox1.Controls.Add(this.updROIWidth);
        this.groupBox1.Controls.Add(this.updYOffset);
        this.groupBox1.Controls.Add(this.updXOffset);
        this.groupBox1.Controls.Add(this.btnROIReset);
        this.groupBox1.Controls.Add(this.btnROIApply);
        this.groupBox1.Controls.Add(this.label9);
        this.groupBox1.Controls.Add(this.trkHeight);
        this.groupBox1.Controls.Add(this.label8);
        this.groupBox1.Controls.Add(this.label3);
        this.groupBox1.Controls.Add(this.trkWidth);
        this.groupBox1.Controls.Add(this.label1);
        this.groupBox1.Controls.Add(this.trkYOffset);
        this.groupBox1.Controls.Add(this.trkXOffset);
        this.groupBox1.Location = new System.Drawing.Point(12, 211);
        this.groupBox1.Name = "groupBox1";
        this.groupBox1.Size = new System.Drawing.Size(164, 336);
        this.groupBox1.TabIndex = 34;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = "Region of Interest";
        // 
        // updROIHeight
        // 
        this.updROIHeight.Increment = new decimal(new int[] {
            4,
            0,
            0,
            0});
        this.updROIHeight.Location = new System.Drawing.Point(111, 193);
        this.updROIHeight.Maximum = new decimal(new int[] {
            480,
            0,
            0,
            0});
        this.updROIHeight.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
        this.updROIHeight.Name = "updROIHeight";
        this.updROIHeight.Size = new System.Drawing.Size(48, 20);
        this.updROIHeight.TabIndex = 42;
        this.updROIHeight.Value = new decimal(new int[] {
            480,
            0,
            0,
            0});
        // 
        // updROIWidth
        // 
        this.updROIWidth.Increment = new decimal(new int[] {
            4,
            0,
            0,
            0});
        this.updROIWidth.Location = new System.Drawing.Point(111, 135);
        this.updROIWidth.Maximum = new decimal(new int[] {
            640,
            0,
            0,
            0});
        this.updROIWidth.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
        this.updROIWidth.Name = "updROIWidth";
        this.updROIWidth.Size = new System.Drawing.Size(48, 20);
        this.updROIWidth.TabIndex = 41;
        this.updROIWidth.Value = new decimal(new int[] {
            640,
            0,
            0,
            0});
        // 
        // updYOffset
        // 
        this.updYOffset.Increment = new decimal(new int[] {
            4,
            0,
            0,
            0});
        this.updYOffset.Location = new System.Drawing.Point(111, 77);
        this.updYOffset.Maximum = new decimal(new int[] {
            476,
            0,
            0,
            0});
        this.updYOffset.Name = "updYOffset";
        this.updYOffset.Size = new System.Drawing.Size(48, 20);
        this.updYOffset.TabIndex = 40;
        // 
        // updXOffset
        // 
        this.updXOffset.Increment = new decimal(new int[] {
            4,
            0,
            0,
            0});
        this.updXOffset.Location = new System.Drawing.Point(111, 21);
        this.updXOffset.Maximum = new decimal(new int[] {
            636,
            0,
            0,
            0});
        this.updXOffset.Name = "updXOffset";
        this.updXOffset.Size = new System.Drawing.Size(48, 20);
        this.updXOffset.TabIndex = 39;
        // 
        // updGain
        // 
        this.updGain.Location = new System.Drawing.Point(338, 10);
        this.updGain.Name = "updGain";
        this.updGain.Size = new System.Drawing.Size(60, 20);
        this.updGain.TabIndex = 35;
        // 
        // updBrightness
        // 
        this.updBrightness.Location = new System.Drawing.Point(338, 53);
        this.updBrightness.Name = "updBrightness";
        this.updBrightness.Size = new System.Drawing.Size(60, 20);
        this.updBrightness.TabIndex = 36;
        // 
        // updContrast
        // 
        this.updContrast.Location = new System.Drawing.Point(758, 56);
        this.updContrast.Name = "updContrast";
        this.updContrast.Size = new System.Drawing.Size(60, 20);
        this.updContrast.TabIndex = 37;
        // 
        // updGamma
        // 
        this.updGamma.DecimalPlaces = 1;
        this.updGamma.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
        this.updGamma.Location = new System.Drawing.Point(758, 12);
        this.updGamma.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            65536});
        this.updGamma.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            65536});
        this.updGamma.Name = "updGamma";
        this.updGamma.Size = new System.Drawing.Size(60, 20);
        this.updGamma.TabIndex = 38;
        this.updGamma.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
        // 
        // cboShutter
        // 
        this.cboShutter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboShutter.FormattingEnabled = true;
        this.cboShutter.Items.AddRange(new object[] {
            "1/2",
            "1/4",
            "1/7.5",
            "1/15",
            "1/20",
            "1/30",
            "1/50",
            "1/60",
            "1/100",
            "1/120",
            "1/200",
            "1/250",
            "1/500",
            "1/750",
            "1/1000",
            "1/2000",
            "1/3000",
            "1/4000",
            "1/5000"});
        this.cboShutter.Location = new System.Drawing.Point(17, 77);
        this.cboShutter.Name = "cboShutter";
        this.cboShutter.Size = new System.Drawing.Size(121, 21);
        this.cboShutter.TabIndex = 39;
        this.cboShutter.SelectedIndexChanged += new System.EventHandler(this.cboShutter_SelectedIndexChanged);
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(16, 61);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(101, 13);
        this.label2.TabIndex = 40;
        this.label2.Text = "Shutter Speed (sec)";
        // 
        // label10
        // 
        this.label10.AutoSize = true;
        this.label10.Location = new System.Drawing.Point(16, 13);
        this.label10.Name = "label10";
        this.label10.Size = new System.Drawing.Size(96, 13);
        this.label10.TabIndex = 41;
        this.label10.Text = "Camera Resolution";
        // 
        // btnResetPix
        // 
        this.btnResetPix.Location = new System.Drawing.Point(309, 84);
        this.btnResetPix.Name = "btnResetPix";
        this.btnResetPix.Size = new System.Drawing.Size(89, 23);
        this.btnResetPix.TabIndex = 43;
        this.btnResetPix.Text = "Reset Controls";
        this.btnResetPix.UseVisualStyleBackColor = true;
        this.btnResetPix.Click += new System.EventHandler(this.btnResetPix_Click);
        // 
        // labVerDriver
        // 
        this.labVerDriver.AutoSize = true;
        this.labVerDriver.Location = new System.Drawing.Point(16, 557);
        this.labVerDriver.Name = "labVerDriver";
        this.labVerDriver.Size = new System.Drawing.Size(75, 13);
        this.labVerDriver.TabIndex = 44;
        this.labVerDriver.Text = "Driver version:";
        // 
        // labVerPlugin
        // 
        this.labVerPlugin.AutoSize = true;
        this.labVerPlugin.Location = new System.Drawing.Point(16, 579);
        this.labVerPlugin.Name = "labVerPlugin";
        this.labVerPlugin.Size = new System.Drawing.Size(73, 13);
        this.labVerPlugin.TabIndex = 45;
        this.labVerPlugin.Text = "Proxy version:";
        // 
        // lbCameras
        // 
        this.lbCameras.FormattingEnabled = true;
        this.lbCameras.Location = new System.Drawing.Point(414, 9);
        this.lbCameras.Name = "lbCameras";
        this.lbCameras.Size = new System.Drawing.Size(182, 43);
        this.lbCameras.TabIndex = 46;
        // 
        // labFrameRate
        // 
        this.labFrameRate.AutoSize = true;
        this.labFrameRate.Location = new System.Drawing.Point(517, 89);
        this.labFrameRate.Name = "labFrameRate";
        this.labFrameRate.Size = new System.Drawing.Size(39, 13);
        this.labFrameRate.TabIndex = 47;
        this.labFrameRate.Text = "FPS: 0";
        // 
        // btnSnapshot
        // 
        this.btnSnapshot.Location = new System.Drawing.Point(17, 117);
        this.btnSnapshot.Name = "btnSnapshot";
        this.btnSnapshot.Size = new System.Drawing.Size(75, 23);
        this.btnSnapshot.TabIndex = 48;
        this.btnSnapshot.Text = "Snapshot";
        this.btnSnapshot.UseVisualStyleBackColor = true;
        this.btnSnapshot.Click += new System.EventHandler(this.btnSnapshot_Click);
        // 
        // WrapperTest
        // 
        this.ClientSize = new System.Drawing.Size(825, 612);
        this.Controls.Add(this.btnSnapshot);
        this.Controls.Add(this.labFrameRate);
        this.Controls.Add(this.lbCameras);
        this.Controls.Add(this.labVerPlugin);
        this.Controls.Add(this.labVerDriver);
        this.Controls.Add(this.btnResetPix);
        this.Controls.Add(this.label10);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.cboShutter);
        this.Controls.Add(this.updGamma);
        this.Controls.Add(this.updContrast);
        this.Controls.Add(this.updBrightness);
        this.Controls.Add(this.updGain);
        this.Controls.Add(this.groupBox1);
        this.Controls.Add(this.chkFlip);
        this.Controls.Add(this.cboResolution);
        this.Controls.Add(this.chkMirror);
        this.Controls.Add(this.labFrameCount);
        this.Controls.Add(this.label6);
        this.Controls.Add(this.label7);
        this.Controls.Add(this.trkContrast);
        this.Controls.Add(this.trkGamma);
        this.Controls.Add(this.btnStartStop);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.trkBrightness);
        this.Controls.Add(this.trkGain);
        this.Controls.Add(this.picVideo);
        this.Name = "WrapperTest";
        this.Text = "Videology C# Viewer";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WrapperTest_FormClosing);
        ((System.ComponentModel.ISupportInitialize)(this.picVideo)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkXOffset)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkGain)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkBrightness)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkContrast)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkGamma)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkYOffset)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkWidth)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.trkHeight)).EndInit();
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.updROIHeight)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.updROIWidth)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.updYOffset)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.updXOffset)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.updGain)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.updBrightness)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.updContrast)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.updGamma)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion

    [STAThread]
    static void Main() 
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // Blocks until the form closes.
        Application.Run(new WrapperTest());
    }

    /// <summary>
    /// Re-enumerates cameras, rebuilds the list box and restores the previous selection by
    /// position.
    /// </summary>
    void CheckCount()
    {
        this.cw.Enumerate();

        // Read before Clear, which drops the selection; -1 (nothing selected) is restored as no
        // selection, and an index past the new count is lost.
        int SelectedIndex = this.lbCameras.SelectedIndex;

        btnStartStop.Enabled = cw.Count > 0;
               
        lbCameras.Items.Clear();
        for( int i = 0; i < cw.Count; i++ )
        {
            lbCameras.Items.Add( this.cw.GetName(i) );
        }

        if( SelectedIndex < this.lbCameras.Items.Count )
        {
            this.lbCameras.SelectedIndex = SelectedIndex;
        }
    }

    /// <summary>
    /// At 500 ms while open it shows frame count and rate; at 2000 ms while closed it rescans so
    /// newly plugged cameras appear.
    /// </summary>
    void OnTick(object obj, EventArgs ea)
    {
        if( Opened )
        {
            labFrameCount.Text = string.Format("Frames: {0}", Frames);
            labFrameRate.Text = string.Format("FPS: {0}", cw.FrameRate);
        }
        else
        {
            CheckCount();
        }
    }

    /// <summary>
    /// Installed only between GoGraph and StopGraph; returning false lets every message continue to
    /// normal dispatch.
    /// </summary>
    public bool PreFilterMessage(ref Message aMessage)
    {
        // A device vanished. If the filter graph is involved, it
        // is no longer valid. Stop the video and remove it.
        if (aMessage.Msg == Camera.WM_FGEVENTS)
        {
            if (aMessage.WParam.ToInt32() == EC_DEVICE_LOST)
            {
                // Stops capture, closes the camera and removes this filter before the message box
                // is shown.
                this.StopGraph();

                MessageBox.Show("Camera was unplugged.");
                this.picVideo.Refresh();
            }
        }

        return false;
    }

    /// <summary>
    /// True between MouseDown and MouseUp on the video box; MouseMove draws the band only while it
    /// is set.
    /// </summary>
    Boolean bHaveMouse;
    Point   ptOriginal;    // Origin of rubber band in client window coordinates
    Point   ptLast;        // Last processed mouse cursor position 

    private void picVideo_MouseDown(object sender, MouseEventArgs e)
    {
        bHaveMouse = true;

        this.ptOriginal.X = e.X;
        this.ptOriginal.Y = e.Y;

        // -1 means no move since the press, so MouseUp knows no band is on screen to erase.
        this.ptLast.X = -1;
        this.ptLast.Y = -1;
    }

    // Arrange two corner points into a rectangle
    private Rectangle SortPoints(Point p1, Point p2)
    {
        // Normalizes any two corners: (100,50) and (20,80) give X 20, Y 50, width 80, height 30.
        return new Rectangle()
        {
            X = Math.Min( p1.X, p2.X ),
            Y = Math.Min( p1.Y, p2.Y ),
            Width = Math.Abs( p1.X - p2.X ),
            Height = Math.Abs( p1.Y - p2.Y )
        };
    }

    // Draw rubber band between two points, relative to the control's client area.
    private void DrawRubberBand(Point p1, Point p2)
    {
        // Convert the point to screen coordinates.
        p1 = picVideo.PointToScreen(p1);
        // DrawReversibleFrame works in screen coordinates and inverts pixels, so drawing the same
        // frame twice erases it.
        p2 = picVideo.PointToScreen(p2);

        // Normalize the rectangle.
        Rectangle rc = SortPoints( p1, p2 );

        // Draw a reversible frame.
        ControlPaint.DrawReversibleFrame(rc, Color.Red, FrameStyle.Dashed);
    }

    /// <summary>
    /// Erases the last band, rejects clicks without a drag and rectangles under 4 pixels, then
    /// moves the sliders and sends the ROI.
    /// </summary>
    private void picVideo_MouseUp(object sender, MouseEventArgs e)
    {
        bHaveMouse = false;
     
        //if some data came in subsequent to dragging
        if( this.ptLast.X != -1 )
        {
            this.DrawRubberBand( this.ptOriginal, this.ptLast );
        }

        // Only a press without any move leaves -1 here; the user hears a beep and nothing changes.
        if( this.ptLast.X < 0 || this.ptLast.Y < 0 ) 
        {
            System.Console.Beep();
            return;
        }

        Rectangle rc = this.SortPoints( this.ptOriginal, this.ptLast );

        Log.Info( "Rubber band to {0}x{1}", rc.Width, rc.Height );

        this.ptLast.X = -1;
        this.ptLast.Y = -1;

        this.ptOriginal.X = -1;
        this.ptOriginal.Y = -1;

        // A drag 2 pixels wide, for example, is rejected because the ROI controls' minimum size is
        // 4.
        if( rc.Width < 4 || rc.Height < 4 )
        {
            System.Console.Beep();
            return;
        }

        // Each assignment raises Changed, which through TweakROI calls btnROIApply_Click; while
        // open that sends an ROI mixing new and old values before the final SetROI.
        slXOffset.Value = rc.Left;
        slYOffset.Value = rc.Top;
        slROIWidth.Value = rc.Width;
        slROIHeight.Value = rc.Height;

        // Sent as dragged, without the frame-size clipping done in btnROIApply_Click and without
        // checking Opened.
        this.cw.SetROI( rc );
    }

    private void picVideo_MouseMove(object sender, MouseEventArgs e)
    {
        Point pt = new Point( e.X, e.Y );

        if( bHaveMouse )
        {
            if( this.ptLast.X != -1 )
            {
                // Redrawing the previous band at its old place erases it before the new band is
                // drawn.
                this.DrawRubberBand( this.ptOriginal, this.ptLast );
            }

            this.ptLast = pt;
            this.DrawRubberBand( this.ptOriginal, pt );
        }
    }

    private void GoGraph()
    {
        int SelectedIndex = this.lbCameras.SelectedIndex;
        // With nothing selected the first camera is opened.
        if( SelectedIndex < 0 )
        {
            SelectedIndex = 0;
        }

        try
        {
            cw.Open(SelectedIndex);
            this.Opened = true;
        }
        catch
        {
            // Any exception from Open lands here; Opened stays false and nothing else is set up.
            MessageBox.Show("No camera found.");
            return;
        }

        // One delegate serves both paths: the stream callback is registered with context zero and
        // the snapshot callback with 1, which Callback treats as a snapshot.
        Videology.BufferDelegate cb = new Videology.BufferDelegate(Callback);

        cw.SetCallback(PixelFormat.RGB24, cb, IntPtr.Zero);
        cw.SetSnapCallback(cb, new IntPtr(1) );
        cw.FrameRate = 15;

        cw.WindowParent = this.picVideo.Handle;

        Frames = 0;

        if (FirstStart)
        {
            // Opened is already true, so each slider assignment raises Changed and writes the
            // value straight back to the camera.
            slBrightness.Value = cw.Brightness;
            // Gamma is scaled to tenths for the slider, so 1.0 becomes 10.
            slGamma.Value = (int)(cw.Gamma*10.0);
            slContrast.Value = cw.Contrast;
            if (cw.IsVideology)
            {
                slGain.Value = cw.Gain;
                // Throws if the camera's exposure is not one of the rounded divisors; the
                // selection change also writes the exposure back through
                // cboShutter_SelectedIndexChanged.
                cboShutter.SelectedIndex = IndexFromSpeed[cw.Exposure];
            }

            FirstStart = false;
        }
        else
        {
            if (cw.IsVideology)
                cw.Gain = slGain.Value;

            cw.Brightness = slBrightness.Value;
            cw.Gamma = slGamma.ValueF;
            cw.Contrast = slContrast.Value;
        }

        // Sizes the box and the camera frame before the filter is installed and capture starts.
        SetFrameSize();
        Application.AddMessageFilter(this);

        this.btnStartStop.Text = "Stop";

        // Shortens the interval so frame statistics refresh twice a second while running.
        this.timer1.Interval = 500;

        Log.Info( "Call cw->Start" );
        cw.Start( CameraMode.Continuous );
    }

    /// <summary>
    /// Called from the Start/Stop button, on device loss and on form closing; Opened is cleared
    /// only after Stop and Close, then the camera list is refreshed.
    /// </summary>
    private void StopGraph()
    {
        this.btnStartStop.Text = "Start";
        this.timer1.Interval = 2000;

        Application.RemoveMessageFilter(this);

        if( this.cw != null )
        {
            Log.Info( "Call cw->Stop" );
            this.cw.Stop();
            Log.Info( "Call cw->Close" );
            this.cw.Close();
        }

        Opened = false;

        CheckCount();
    }

    /// <summary>
    /// Counts every frame; for context 1 it also writes the frame to a numbered BMP in My Pictures,
    /// which File.Create overwrites if it exists.
    /// </summary>
    void Callback(int Context, IntPtr data, int size, int width, int height)
    {
        if (Context == 1)
        {
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            string file = string.Format(@"{0}\snap{1:D4}.bmp", folder, this.Snaps);
            this.Snaps++;

            using (System.IO.FileStream stm = System.IO.File.Create(file))
            {
                // The buffer is read as bottom-up 24-bit rows of width*3 bytes, so scan0 points at
                // the last row and the negative stride walks upward: for 640x480 the start is
                // 479*1920 = 919680 bytes in.
                Bitmap readyImage = new Bitmap(width, height, -width * 3, System.Drawing.Imaging.PixelFormat.Format24bppRgb, new IntPtr(data.ToInt64() + ((height - 1) * width * 3)));
                readyImage.Save(stm, System.Drawing.Imaging.ImageFormat.Bmp);
                readyImage.Dispose();
            }
        }

        Frames++;
    }

    private void SetFrameSize()
    {
        this.picVideo.ClientSize = this.FrameSize;
        // The form grows to fit the frame but never below a 640x480 box: a 1280x1024 frame gives
        // 182+1280+4 = 1466 by 115+1024+4 = 1143, and 320x240 gives 826 by 599.
        this.ClientSize = new Size(picVideo.Left + Math.Max(640, this.FrameSize.Width) + 4,
                                   picVideo.Top + Math.Max(480, this.FrameSize.Height) + 4);

        this.cw.SetFrameSize(this.FrameSize);
    }

    private void slGain_Changed(object sender, EventArgs e)
    {
        if( Opened )
        {
            Log.Info( "Set gain to {0}", slGain.Value );
            // Any exception from setting gain is ignored, leaving the slider and the camera out of
            // step.
            try
            {
                this.cw.Gain = slGain.Value;
            }
            catch
            {
            }
        }
    }

    private void slContrast_Changed(object sender, EventArgs e)
    {
        if( Opened )
        {
            Log.Info( "Set contrast to {0}", slContrast.Value );
            this.cw.Contrast = slContrast.Value;
        }
    }

    private void slBrightness_Changed(object sender, EventArgs e)
    {
        if( Opened )
        {
            Log.Info( "Set brightness to {0}", slBrightness.Value );
            this.cw.Brightness = slBrightness.Value;
        }
    }

    private void slGamma_Changed(object sender, EventArgs e)
    {
        if( Opened )
        {
            Log.Info( "Set gamma to {0}", slGamma.ValueF );
            this.cw.Gamma = slGamma.ValueF;
        }
    }

    private void btnStartStop_Click(object sender, EventArgs e)
    {
        // The button caption doubles as the running state; GoGraph and StopGraph set it.
        if( btnStartStop.Text == "Start" )
        {
            GoGraph();
        }
        else
        {
            StopGraph();
        }
    }

    /// <summary>
    /// If the camera throws NotImplementedException the box is unchecked and disabled; unchecking
    /// re-enters this handler, which lands in the same catch.
    /// </summary>
    private void chkMirror_CheckedChanged(object sender, EventArgs e)
    {
        if (Opened)
        {
            try
            {
                cw.SetMirror(chkMirror.Checked);
                Log.Info( "Set mirror to {0}", chkMirror.Checked );
            }
            catch (NotImplementedException)
            {
                this.chkMirror.Checked = false;
                this.chkMirror.Enabled = false;
            }
        }
    }

    private void chkFlip_CheckedChanged(object sender, EventArgs e)
    {
        if (Opened)
        {
            try
            {
                cw.SetFlip(chkFlip.Checked);
                Log.Info( "Set flip to {0}", chkFlip.Checked );
            }
            catch (NotImplementedException)
            {
                this.chkFlip.Checked = false;
                this.chkFlip.Enabled = false;
            }
        }
    }

    private void cboResolution_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Skips the constructor's own SelectedIndex assignment.
        if( this.Initializing ) return;

        string s = this.cboResolution.SelectedItem.ToString();
        string[] parts = s.Split( 'x' );

        // "1024x768" splits into 1024 and 768.
        this.FrameSize.Width = int.Parse( parts[0] );
        this.FrameSize.Height = int.Parse( parts[1] );

        this.SetFrameSize();

        // Reset all the ROI controls
        slXOffset.Value = slYOffset.Value = 0;
        // Offsets of 0 and a size of 4 fit every listed resolution, so the sliders already hold
        // legal values when the maximums change below.
        slROIWidth.Value = slROIHeight.Value = 4;

        // For 800x600 the offset maximums become 796 and 596, leaving room for the 4-pixel minimum
        // ROI.
        updXOffset.Maximum = (trkXOffset.Maximum = FrameSize.Width-4);
        updYOffset.Maximum = (trkYOffset.Maximum = FrameSize.Height-4);

        updROIWidth.Maximum = (trkWidth.Maximum = FrameSize.Width);
        updROIHeight.Maximum = (trkHeight.Maximum = FrameSize.Height);

        slROIWidth.Value = FrameSize.Width;
        slROIHeight.Value = FrameSize.Height;
    }

    /// <summary>
    /// Clips the ROI to the frame and sends it, only while the camera is open.
    /// </summary>
    private void btnROIApply_Click(object sender, EventArgs e)
    {
        if (!Opened)
        {
            return;
        }

        // Clip to the frame size
        if (slXOffset.Value + slROIWidth.Value > FrameSize.Width)
        {
            // With a 640 width, X 600 and width 100 give width 40; this assignment raises Changed
            // and re-enters this method once, where no clipping is left to do.
            slROIWidth.Value = FrameSize.Width - slXOffset.Value;
        }
        if (slYOffset.Value + slROIHeight.Value > FrameSize.Height)
        {
            slROIHeight.Value = FrameSize.Height - slYOffset.Value;
        }

        Rectangle rc = new Rectangle(slXOffset.Value, slYOffset.Value,
                                     slROIWidth.Value, slROIHeight.Value);

        cw.SetROI(rc);
    }

    private void btnROIReset_Click(object sender, EventArgs e)
    {
        // Each assignment already applies the ROI through TweakROI while open; the final call
        // applies the full frame explicitly.
        slXOffset.Value = 0;
        slYOffset.Value = 0;
        slROIWidth.Value = FrameSize.Width;
        slROIHeight.Value = FrameSize.Height;
        btnROIApply_Click(sender, e);
    }

    private void cboShutter_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (Opened)
        {
            try
            {
                // A SelectedIndex of -1 or any camera error is swallowed by the empty catch.
                cw.Exposure = SpeedFromIndex[cboShutter.SelectedIndex];
            }
            catch{}
        }
    }

    private void TweakROI(object sender, EventArgs e)
    {
        // Makes every ROI slider change take effect at once while the camera is open.
        this.btnROIApply_Click( sender, e );
    }

    private void WrapperTest_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Stopped first so no tick touches the camera or the camera list during shutdown.
        timer1.Stop();
        if (Opened)
        {
            StopGraph();
        }
    }

    private void btnResetPix_Click(object sender, EventArgs e)
    {
        // Fixed reset values; each slider raises Changed, so while the camera is open they are
        // written to it straight away. Gamma 10 means 1.0.
        this.slGain.Value  = 32;
        this.slBrightness.Value = 64;
        this.slContrast.Value   = 64;
        this.slGamma.Value      = 10;
    }

    public static string GetFileVersion(string fn)
    {
        if (File.Exists(fn) == false)
            return "--.--.--";

        // Returns the ProductVersion field of the file's version resource.
        System.Diagnostics.FileVersionInfo v = System.Diagnostics.FileVersionInfo.GetVersionInfo(fn);

        return v.ProductVersion;
    }

    private void btnSnapshot_Click(object sender, EventArgs e)
    {
        // Context 1 matches the value Callback treats as a snapshot, so the triggered frame is
        // saved to disk.
        this.cw.Trigger(new IntPtr(1));
    }

}
