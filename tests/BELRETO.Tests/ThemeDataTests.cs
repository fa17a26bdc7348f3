/*
 * Takes the theme data that a form built by FormSession holds in its private themeData field,
 * saves it to a temporary file and loads it back, each on a worker task with a 20 second limit.
 * The file is made immutable while loading so that Load must work without writing to it. Sampled
 * fields from buttons, equalizer, resume mode, sliders and labels must match after the round trip,
 * and images need only be present.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace BELRETO.Tests
{
    public class ThemeDataTests
    {
        [Fact]
        public void ThemeDataOfTheShippedThemeRoundTripsThroughXml()
        {
            using (FormSession s = new FormSession())
            {
                // Reflection is needed because themeData is a non-public instance field of Form1.
                FieldInfo field = typeof(Form1).GetField("themeData", BindingFlags.NonPublic | BindingFlags.Instance);
                ThemeData data = (ThemeData)field.GetValue(s.Form);
                string file = Path.GetTempFileName();

                // Save and Load report failures in a message box, so they run where a hang cannot stop the test.
                Task<bool> save = Task.Run(() => ThemeData.Save(data, file));
                Assert.True(save.Wait(20000) && save.Result);
                // The theme loads from a file that may not be written (immutable even for root).
                Process.Start("chattr", "+i " + file).WaitForExit();
                Task<ThemeData> load = Task.Run(() => ThemeData.Load(file));
                // The result of the wait is kept so the attribute is cleared before the assertion,
                // even when Load timed out; the file could not be deleted while immutable.
                bool loaded = load.Wait(20000);
                Process.Start("chattr", "-i " + file).WaitForExit();
                Assert.True(loaded);
                ThemeData back = load.Result;
                File.Delete(file);

                Assert.Equal(data.CommandButtonParam[1].Name, back.CommandButtonParam[1].Name);
                Assert.Equal(data.CommandButtonParam[1].DownImage.UseArea, back.CommandButtonParam[1].DownImage.UseArea);
                Assert.Equal(data.EqualizerParam[2].Value, back.EqualizerParam[2].Value);
                Assert.Equal(data.ResumeModeParam[0].Checked, back.ResumeModeParam[0].Checked);
                Assert.Equal(data.PlayVolumeParam.ImageItems[5].Text, back.PlayVolumeParam.ImageItems[5].Text);
                Assert.Equal(data.PlayVolumeParam.ImageItems[5].Value, back.PlayVolumeParam.ImageItems[5].Value);
                Assert.NotNull(back.PlayVolumeParam.ImageItems[5].Image);
                Assert.Equal(data.TrickPlaySliderParam.ImageItems[3].ValueAry, back.TrickPlaySliderParam.ImageItems[3].ValueAry);
                Assert.Equal(data.TrickPlaySliderParam.ImageItems[3].Size, back.TrickPlaySliderParam.ImageItems[3].Size);
                Assert.NotNull(back.TrickPlaySliderParam.ImageItems[3].SelectedImage);
                Assert.Equal(data.ActiveLabelParam[1].ForeColor, back.ActiveLabelParam[1].ForeColor);
                Assert.Equal(data.ActiveLabelParam[1].Font.FontName, back.ActiveLabelParam[1].Font.FontName);
            }
        }
    }
}
