/*
 * Drives the viewer form through the Ui helpers and checks both its controls and the simulated
 * Camera's private state, read by reflection: opened, roi, frameSize, mirror, flip and thread. The
 * SIMULATED_CAMERAS variable sets how many cameras Enumerate and Open find, and every test that
 * changes it puts it back to null in a finally block, so later tests get the default single
 * camera. Frames come from the camera's own thread, so tests that wait on them pump messages with
 * PumpUntil and a time limit rather than asserting at once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Videology;
using Xunit;

/// <summary>
/// One test a job of the viewer, through the form as Main creates it.
/// </summary>
public class ViewerTests
{
    [Fact]
    public void Start_TakesCameraRangesAndPreselects640x480()
    {
        Ui.Run(f =>
        {
            // Camera ranges reach the controls: gain and contrast top out at 255, and the gamma
            // range 0.5 to 2.0 becomes a slider in tenths, so its minimum is 5.
            Assert.Equal(255, Ui.Find<TrackBar>(f, "trkGain").Maximum);
            Assert.Equal(255, (int)Ui.Find<NumericUpDown>(f, "updContrast").Maximum);
            Assert.Equal(5, Ui.Find<TrackBar>(f, "trkGamma").Minimum);
            Assert.Equal(2.0m, Ui.Find<NumericUpDown>(f, "updGamma").Maximum);
            Assert.Equal("640x480", Ui.Find<ComboBox>(f, "cboResolution").SelectedItem);
            // The driver version shows the same placeholder that GetFileVersion returns for a
            // missing file.
            Assert.Equal("Driver version: --.--.--", Ui.Find<Label>(f, "labVerDriver").Text);
        });
    }

    [Fact]
    public void CameraList_FollowsTheCamerasEveryTwoSecondsWhileStopped()
    {
        // Set before Ui.Run so that the form's first enumeration already finds two cameras;
        // Simulated reads the variable again on every call.
        Environment.SetEnvironmentVariable("SIMULATED_CAMERAS", "2");
        try
        {
            Ui.Run(f =>
            {
                ListBox list = Ui.Find<ListBox>(f, "lbCameras");
                Button start = Ui.Find<Button>(f, "btnStartStop");
                Assert.Equal(2, list.Items.Count);
                Assert.True(start.Enabled);

                Environment.SetEnvironmentVariable("SIMULATED_CAMERAS", "0");
                // Pumping lets the form's timer tick on this thread, and 3000 ms leaves room for a
                // refresh every two seconds.
                Assert.True(Ui.PumpUntil(() => list.Items.Count == 0, 3000));
                Assert.False(start.Enabled);
            });
        }
        finally
        {
            // With the variable unset, Simulated falls back to one camera.
            Environment.SetEnvironmentVariable("SIMULATED_CAMERAS", null);
        }
    }

    [Fact]
    public void StartStop_TakesCameraValuesFirstThenGivesTheControlsValues()
    {
        Ui.Run(f =>
        {
            Camera cam = Ui.Camera(f);
            Ui.Click(f, "btnStartStop");
            Assert.Equal("Stop", Ui.Find<Button>(f, "btnStartStop").Text);
            // Index 0 is open, and FrameRate is 15, not the camera's 30, so the viewer sets it on
            // Start.
            Assert.Equal(0, (int)Ui.Field(cam, "opened"));
            Assert.Equal(15, cam.FrameRate);
            Assert.Equal(Ui.Find<PictureBox>(f, "picVideo").Handle, cam.WindowParent);
            // Brightness 128 and shutter 1/60 are the camera's defaults (brightness 128, Exposure
            // 60), taken into the controls when it starts.
            Assert.Equal(128, (int)Ui.Find<NumericUpDown>(f, "updBrightness").Value);
            Assert.Equal("1/60", Ui.Find<ComboBox>(f, "cboShutter").SelectedItem);

            Ui.Click(f, "btnStartStop");
            Assert.Equal("Start", Ui.Find<Button>(f, "btnStartStop").Text);
            // Stop and Close leave the camera closed and its thread joined and cleared.
            Assert.Equal(-1, (int)Ui.Field(cam, "opened"));
            Assert.Null(Ui.Field(cam, "thread"));

            // While stopped the gain control does not reach the camera, which keeps its default of
            // 100; the next Start writes the control's 7.
            Ui.Find<NumericUpDown>(f, "updGain").Value = 7;
            Assert.Equal(100, cam.Gain);
            Ui.Click(f, "btnStartStop");
            Assert.Equal(7, cam.Gain);
        });
    }

    [Fact]
    public void Start_WithTheCameraGone_SaysNoCameraFound()
    {
        Ui.Run(f =>
        {
            Environment.SetEnvironmentVariable("SIMULATED_CAMERAS", "0");
            try
            {
                // With no simulated cameras Open throws for any index; the form is expected to
                // show this message and stay stopped.
                Assert.Equal("No camera found.", Ui.MessageBoxText(() => Ui.Click(f, "btnStartStop")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SIMULATED_CAMERAS", null);
            }
            Assert.Equal("Start", Ui.Find<Button>(f, "btnStartStop").Text);
        });
    }

    [Fact]
    public void FrameCounter_ShowsTheCountedFramesWhileRunning()
    {
        Ui.Run(f =>
        {
            Label frames = Ui.Find<Label>(f, "labFrameCount");
            Ui.Click(f, "btnStartStop");
            // At 15 fps Run sleeps 1000 / 15 = 66 ms between frames, so the count moves well
            // within two seconds; the second wait shows that it keeps moving.
            Assert.True(Ui.PumpUntil(() => frames.Text != "Frames: 0", 2000));
            Assert.Equal("FPS: 15", Ui.Find<Label>(f, "labFrameRate").Text);
            int shown = int.Parse(frames.Text.Substring("Frames: ".Length));
            Assert.True(Ui.PumpUntil(() => frames.Text != "Frames: " + shown, 2000));
        });
    }

    [Fact]
    public void PictureControls_KeepSliderAndUpDownInStepAndWriteTheCamera()
    {
        Ui.Run(f =>
        {
            Camera cam = Ui.Camera(f);
            // Picture settings reach the camera only while it is open.
            Ui.Find<NumericUpDown>(f, "updGain").Value = 40;
            // The camera's setters throw through RequireOpen while it is closed, and the gain
            // stays at 100.
            Assert.Equal(100, cam.Gain);
            Ui.Click(f, "btnStartStop");
            Ui.Find<NumericUpDown>(f, "updBrightness").Value = 77;
            Assert.Equal(77, Ui.Find<TrackBar>(f, "trkBrightness").Value);
            Assert.Equal(77, cam.Brightness);
            Ui.Find<NumericUpDown>(f, "updGamma").Value = 1.5m;
            // Gamma 1.5 sits on the tenths slider as 15.
            Assert.Equal(15, Ui.Find<TrackBar>(f, "trkGamma").Value);
            Assert.Equal(1.5, cam.Gamma);
            // Each setting sent to the camera is also written to viewerlog.txt.
            Assert.Contains("Set brightness to 77", Ui.LogText());
            Ui.Find<NumericUpDown>(f, "updGain").Value = 41;
            Assert.Equal(41, cam.Gain);
        });
    }

    [Fact]
    public void ResetControls_SetsTheFixedValuesOnControlsAndCamera()
    {
        Ui.Run(f =>
        {
            Camera cam = Ui.Camera(f);
            // Before Start only the controls take them.
            Ui.Click(f, "btnResetPix");
            // Reset sets the controls even while stopped, but the closed camera keeps brightness
            // 128.
            Assert.Equal(64, (int)Ui.Find<NumericUpDown>(f, "updBrightness").Value);
            Assert.Equal(128, cam.Brightness);
            Ui.Click(f, "btnStartStop");
            Ui.Click(f, "btnResetPix");
            // Boxing into object arrays lets the int settings and the double gamma be compared in
            // one assertion.
            Assert.Equal(new object[] { 32, 64, 64, 1.0 }, new object[] { cam.Gain, cam.Brightness, cam.Contrast, cam.Gamma });
            Assert.Equal(64, (int)Ui.Find<NumericUpDown>(f, "updContrast").Value);
            Assert.Equal(1.0m, Ui.Find<NumericUpDown>(f, "updGamma").Value);
        });
    }

    [Fact]
    public void Shutter_OneOver7Point5_SetsExposure8()
    {
        Ui.Run(f =>
        {
            Ui.Click(f, "btnStartStop");
            Ui.Find<ComboBox>(f, "cboShutter").SelectedItem = "1/7.5";
            // The 1/60 entry goes with Exposure 60, and 1/7.5 is expected to give 8.
            Assert.Equal(8, Ui.Camera(f).Exposure);
        });
    }

    [Fact]
    public void MirrorAndFlip_GoToTheCameraWhileOpen()
    {
        Ui.Run(f =>
        {
            Camera cam = Ui.Camera(f);
            Ui.Find<CheckBox>(f, "chkMirror").Checked = true;
            // Mirror is not sent while the camera is closed; flip, set after Start, reaches it.
            Assert.False((bool)Ui.Field(cam, "mirror"));
            Ui.Click(f, "btnStartStop");
            Ui.Find<CheckBox>(f, "chkFlip").Checked = true;
            Assert.True((bool)Ui.Field(cam, "flip"));
            Assert.Contains("Set flip to True", Ui.LogText());
        });
    }

    [Fact]
    public void Resolution_ResizesCameraPictureWindowAndRegion()
    {
        Ui.Run(f =>
        {
            Camera cam = Ui.Camera(f);
            Ui.Click(f, "btnStartStop");
            Ui.Find<ComboBox>(f, "cboResolution").SelectedItem = "1024x768";
            PictureBox pic = Ui.Find<PictureBox>(f, "picVideo");
            Assert.Equal(new Size(1024, 768), pic.ClientSize);
            // The form's client area grows to the picture plus 4 pixels each way: 1024 + 4 = 1028
            // and 768 + 4 = 772.
            Assert.Equal(new Size(pic.Left + 1028, pic.Top + 772), f.ClientSize);
            Assert.Equal(new Size(1024, 768), (Size)Ui.Field(cam, "frameSize"));
            // SetFrameSize also resets the region to the whole new frame.
            Assert.Equal(new Rectangle(0, 0, 1024, 768), (Rectangle)Ui.Field(cam, "roi"));
            // 1020 is the new width 1024 less 4.
            Assert.Equal(1020, Ui.Find<TrackBar>(f, "trkXOffset").Maximum);
            Assert.Equal(768, (int)Ui.Find<NumericUpDown>(f, "updROIHeight").Value);
        });
    }

    [Fact]
    public void RegionControls_SendTheRegionClippedToTheFrame()
    {
        Ui.Run(f =>
        {
            Camera cam = Ui.Camera(f);
            Ui.Click(f, "btnStartStop");
            Ui.Find<NumericUpDown>(f, "updXOffset").Value = 600;
            // An X offset of 600 on a 640-wide frame leaves a width of 640 - 600 = 40, and the
            // camera holds the same region.
            Assert.Equal(40, (int)Ui.Find<NumericUpDown>(f, "updROIWidth").Value);
            Assert.Equal(new Rectangle(600, 0, 40, 480), (Rectangle)Ui.Field(cam, "roi"));

            Ui.Click(f, "btnROIReset");
            // The region reset gives back the whole 640x480 frame.
            Assert.Equal(new Rectangle(0, 0, 640, 480), (Rectangle)Ui.Field(cam, "roi"));
        });
    }

    [Fact]
    public void RubberBand_SetsTheRegionControlsAndCamera()
    {
        Ui.Run(f =>
        {
            PictureBox pic = Ui.Find<PictureBox>(f, "picVideo");
            // The band is dragged up and to the left, from (110, 70) to (10, 20), and comes out as
            // X 10, Y 20, width 100, height 50. The camera is never started here, and SetROI does
            // not require it to be open.
            Ui.Mouse(pic, "Down", 110, 70);
            Ui.Mouse(pic, "Move", 60, 40);
            Ui.Mouse(pic, "Move", 10, 20);
            Ui.Mouse(pic, "Up", 10, 20);
            AssertRegion(f, new Rectangle(10, 20, 100, 50));
        });
    }

    [Fact]
    public void RubberBand_ClickOrBandUnder4Pixels_ChangesNothing()
    {
        Ui.Run(f =>
        {
            PictureBox pic = Ui.Find<PictureBox>(f, "picVideo");
            // A plain click, then a band only 3 pixels wide (10 to 13) though 60 high: neither
            // changes the full-frame region.
            Ui.Mouse(pic, "Down", 10, 20);
            Ui.Mouse(pic, "Up", 10, 20);
            Ui.Mouse(pic, "Down", 10, 20);
            Ui.Mouse(pic, "Move", 13, 80);
            Ui.Mouse(pic, "Up", 13, 80);
            AssertRegion(f, new Rectangle(0, 0, 640, 480));
        });
    }

    /// <summary>
    /// The region controls and the camera both hold the region.
    /// </summary>
    private static void AssertRegion(WrapperTest f, Rectangle region)
    {
        // The four up-downs are read in X, Y, width, height order to match the rectangle.
        Assert.Equal(new[] { region.X, region.Y, region.Width, region.Height },
            new[] { "updXOffset", "updYOffset", "updROIWidth", "updROIHeight" }
                .Select(name => (int)Ui.Find<NumericUpDown>(f, name).Value).ToArray());
        Assert.Equal(region, (Rectangle)Ui.Field(Ui.Camera(f), "roi"));
    }

    [Fact]
    public void Snapshot_SavesTheNextFrameUprightAndKeepsRunning()
    {
        string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "snap0000.bmp");
        // The old file is deleted first, so File.Exists can only see a snapshot saved by this run.
        File.Delete(file);
        Ui.Run(f =>
        {
            Ui.Click(f, "btnStartStop");
            Ui.Click(f, "btnSnapshot");
            Assert.True(Ui.PumpUntil(() => File.Exists(file), 3000));
            int frames = (int)Ui.Field(f, "Frames");
            // More than two further frames after the snapshot show that the stream did not stop.
            Assert.True(Ui.PumpUntil(() => (int)Ui.Field(f, "Frames") > frames + 2, 3000));
            Ui.Click(f, "btnStartStop");
        });
        using (Bitmap snap = new Bitmap(file))
        {
            Assert.Equal(new Size(640, 480), snap.Size);
            // Green rises top to bottom. Only the left column is read: libgdiplus saves a 24-bit
            // bitmap made on outside memory as if it had 4 bytes a pixel.
            Assert.Equal(Color.FromArgb(0, 0, 0), snap.GetPixel(0, 0));
            // Deliver sets green to fy * 255 / 479, so it is 0 at the top row and 255 at row 479.
            // Red at column 0 is 0 * 255 / 639 = 0, and blue is never written, so it stays 0. This
            // puts the bottom-up buffer right side up.
            Assert.Equal(Color.FromArgb(0, 255, 0), snap.GetPixel(0, 479));
        }
    }

    [Fact]
    public void DeviceLost_StopsAndSaysUnplugged_OtherMessagesPassOn()
    {
        Ui.Run(f =>
        {
            Ui.Click(f, "btnStartStop");
            // The test expects event code 5 to leave the video running.
            Ui.Post(f, Camera.WM_FGEVENTS, 5);
            Assert.Equal("Stop", Ui.Find<Button>(f, "btnStartStop").Text);

            // The test expects event code 31 to stop the video, close the camera and report the
            // unplug.
            Assert.Equal("Camera was unplugged.", Ui.MessageBoxText(() => Ui.Post(f, Camera.WM_FGEVENTS, 31)));
            Assert.Equal("Start", Ui.Find<Button>(f, "btnStartStop").Text);
            Assert.Equal(-1, (int)Ui.Field(Ui.Camera(f), "opened"));
        });
    }

    [Fact]
    public void Close_StopsTheTimerAndTheVideo()
    {
        // The form is kept so that it can still be inspected after Ui.Run has closed it.
        WrapperTest form = null;
        Ui.Run(f =>
        {
            form = f;
            Ui.Click(f, "btnStartStop");
        });
        // After Close the refresh timer is off and Stop has joined and cleared the camera thread.
        Assert.False(((Timer)Ui.Field(form, "timer1")).Enabled);
        Assert.Null(Ui.Field(Ui.Camera(form), "thread"));
    }

    [Fact]
    public void Log_WritesTheConsoleAndATimeStampedFile()
    {
        TextWriter console = Console.Out;
        StringWriter captured = new StringWriter();
        Console.SetOut(captured);
        try
        {
            Log.Info("Rubber band to {0}x{1}", 12, 34);
        }
        finally
        {
            // Console output is restored in finally, so a failing Log call cannot leave later
            // output captured.
            Console.SetOut(console);
        }
        Assert.Equal("Rubber band to 12x34" + Environment.NewLine, captured.ToString());
        // The file line carries an hh:mm:ss.t time stamp that the console line does not.
        Assert.Matches(@"\d\d:\d\d:\d\d\.\d Rubber band to 12x34", Ui.LogText());
    }

    [Fact]
    public void GetFileVersion_ReadsTheVersionOrShowsAPlaceholder()
    {
        Assert.StartsWith("1.0.0", WrapperTest.GetFileVersion(typeof(WrapperTest).Assembly.Location));
        // A file that cannot be read gives the placeholder instead of an exception.
        Assert.Equal("--.--.--", WrapperTest.GetFileVersion("no-such-driver.sys"));
    }
}
