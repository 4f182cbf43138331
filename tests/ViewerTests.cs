using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class ViewerTests
{
    [Fact]
    public void Start_TakesCameraRangesAndPreselects640x480()
    {
        Ui.Run(f =>
        {
            Assert.Equal(255, Ui.Find<TrackBar>(f, "trkGain").Maximum);
            Assert.Equal(255, (int)Ui.Find<NumericUpDown>(f, "updContrast").Maximum);
            Assert.Equal(5, Ui.Find<TrackBar>(f, "trkGamma").Minimum);
            Assert.Equal(2.0m, Ui.Find<NumericUpDown>(f, "updGamma").Maximum);
            Assert.Equal("640x480", Ui.Find<ComboBox>(f, "cboResolution").SelectedItem);
            Assert.Equal("Driver version: --.--.--", Ui.Find<Label>(f, "labVerDriver").Text);
        });
    }

    [Fact]
    public void Snapshot_SavesTheNextFrameUprightAndKeepsRunning()
    {
        string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "snap0000.bmp");
        File.Delete(file);
        Ui.Run(f =>
        {
            Ui.Click(f, "btnStartStop");
            Ui.Click(f, "btnSnapshot");
            Assert.True(Ui.PumpUntil(() => File.Exists(file), 3000));
            int frames = (int)Ui.Field(f, "Frames");
            Assert.True(Ui.PumpUntil(() => (int)Ui.Field(f, "Frames") > frames + 2, 3000));
            Ui.Click(f, "btnStartStop");
        });
        using (Bitmap snap = new Bitmap(file))
        {
            Assert.Equal(new Size(640, 480), snap.Size);
            // Green rises top to bottom. Only the left column is read: libgdiplus saves a 24-bit
            // bitmap made on outside memory as if it had 4 bytes a pixel.
            Assert.Equal(Color.FromArgb(0, 0, 0), snap.GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(0, 255, 0), snap.GetPixel(0, 479));
        }
    }
}
