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
}
