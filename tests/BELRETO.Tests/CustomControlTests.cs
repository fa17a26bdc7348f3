/*
 * Builds the skinned slider, button, radio and volume controls straight from their parameter
 * classes, outside the program's window. Painting is checked by calling OnPaint into a bitmap,
 * together with how the radio and the volume behave when items are missing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CustomControls;
using Xunit;

namespace BELRETO.Tests
{
    /// <summary>
    /// The skinned controls on parents and with items other than the shipped theme's.
    /// </summary>
    public class CustomControlTests
    {
        private static Bitmap Paint(Control c)
        {
            // OnPaint is protected, so it is reached by reflection and drawn into a bitmap of the
            // control's size, with no window on screen.
            Bitmap bitmap = new Bitmap(c.Width, c.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                MethodInfo paint = typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance);
                paint.Invoke(c, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, c.Width, c.Height)) });
            }
            return bitmap;
        }

        private static ImageParam Skin()
        {
            // skin.png sits next to the test assembly.
            return new ImageParam(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin.png"));
        }

        [Fact]
        public void ControlsPaintTheirParentsSliceAndSkipWhatIsMissing()
        {
            Bitmap background = new Bitmap(200, 40);
            for (int x = 0; x < 200; x++)
            {
                for (int y = 0; y < 40; y++)
                {
                    // Red follows x and green follows y, so every pixel of the 200 by 40 image
                    // differs and shows where a slice came from.
                    background.SetPixel(x, y, Color.FromArgb(x, y, 0));
                }
            }
            Form skinned = new Form();
            skinned.BackgroundImage = background;
            ImageSliderParam param = new ImageSliderParam("sld", 100, 10, 80, 16);
            param.Maximum = 1;
            param.ImageItems = new[] { new ImageSliderItem(new Rectangle(20, 0, 20, 16), new Bitmap(20, 16), new Bitmap(20, 16), true, 0), null };
            ImageSlider slider = new ImageSlider(param);
            skinned.Controls.Add(slider);
            // The slider sits at (100,10), so its pixel (25,5) must match the parent's (125,15);
            // it paints its own slice of the background.
            Assert.Equal(background.GetPixel(125, 15), Paint(slider).GetPixel(25, 5));
            // Index 1 is a null item; painting it, and painting controls on a form with no
            // background image, must just not throw.
            slider.SelectedIndex = 1;
            Paint(slider);

            Form plain = new Form();
            ImageButton bare = new ImageButton();
            ImageButton button = new ImageButton(new ButtonParam("btn", 0, 0, 20, 20, Skin(), Skin()));
            ImageRadioButton radio = new ImageRadioButton(new RadioButtonParam("rdo", 0, 0, 20, 20, Skin(), Skin(), Skin(), Skin(), 0, false));
            plain.Controls.AddRange(new Control[] { bare, button, radio });
            Paint(bare);
            Paint(button);
            Paint(radio);
        }

        [Fact]
        public void ALoneRadioButtonTogglesAndAnEmptyVolumeSlotHasNoValue()
        {
            ImageRadioButton radio = new ImageRadioButton(new RadioButtonParam("rdo", 0, 0, 20, 20, Skin(), Skin(), Skin(), Skin(), 0, false));
            MethodInfo up = typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
            // A radio with no group around it is checked by a single left-button release.
            up.Invoke(radio, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
            Assert.True(radio.Checked);

            ImageVolumeParam param = new ImageVolumeParam("vol", 0, 0, 40, 10);
            param.Maximum = 1;
            // With slot 0 null, the new volume's value and text must come back null.
            param.ImageItems = new[] { null, new ImageVolumeItem(new Rectangle(20, 0, 20, 10), Skin(), true, "0", 0) };
            ImageVolume volume = new ImageVolume(param);
            Assert.Null(volume.SelectedValue);
            Assert.Null(volume.SelectedText);
        }
    }
}
