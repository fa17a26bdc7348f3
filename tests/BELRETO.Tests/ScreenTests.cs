using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CustomControls;
using Xunit;

namespace BELRETO.Tests
{
    /// <summary>
    /// Start and the display jobs (live status, media, track info) against the device stand-in.
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// Label colours the theme uses for an active item and for a greyed-out one.
        /// </summary>
        private static readonly Color Active = ColorTranslator.FromHtml("#E0E0E0");
        private static readonly Color Disabled = ColorTranslator.FromHtml("#606060");

        /// <summary>
        /// The mode icon is a plain colour, so its top-left pixel tells the modes apart, e.g.
        /// C03030 when stopped and 30C030 while playing.
        /// </summary>
        internal static Color ModeIcon(FormSession s)
        {
            return s.UI(() => ((Bitmap)((PictureBox)s.Form.Controls["pictMode"]).BackgroundImage).GetPixel(0, 0));
        }

        private static Color LabelColor(FormSession s, string name)
        {
            return s.UI(() => ((ActiveLabel)s.Form.Controls[name]).ForeColor);
        }

        [Fact]
        public void StartShowsThemeAndDeviceState()
        {
            using (FormSession s = new FormSession())
            {
                Assert.Equal("BELRETO", s.UI(() => s.Form.Text));
                // The window takes the size of the theme's 520 by 312 background.
                Assert.Equal(new Size(520, 312), s.UI(() => s.Form.Size));
                Assert.Equal(new Size(520, 312), s.UI(() => s.Form.BackgroundImage.Size));
                Assert.Equal("VER. 12", s.Text("actVersion"));
                Assert.Equal("-30db", s.Text("actPlayVolume"));
                Assert.Equal("-4db", s.Text("actTrickPlayVolume"));
                // Start-up sends the trick-play volume and times before anything is pressed.
                s.WaitTrace("CMD 5B010200");
                s.WaitTrace("CMD 5B002C018403");
            }
        }

        [Fact]
        public void StartWithoutTheDeviceShowsTheErrorOpensAndExits()
        {
            using (FormSession s = new FormSession(device: false))
            {
                Form box = null;
                // FormSession does not wait for the window when there is no device, so the error
                // box is found first among the open forms and closed; only then is the window
                // awaited.
                FormSession.WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is Form1))) != null);
                Assert.Equal("BELRETO", box.Text);
                box.Invoke(new Action(box.Close));

                s.WaitShown();
                Assert.Equal("", s.Text("actVersion"));
                // S1 is still empty half a second later, so no status was filled in without a
                // device.
                Thread.Sleep(500);
                Assert.Equal("", s.Text("actS1Value"));
                Assert.True(s.Exit());
            }
        }

        [Fact]
        public void LiveStatusFollowsThePlayer()
        {
            using (FormSession s = new FormSession())
            {
                // The player starts stopped: status 34 with the red icon.
                FormSession.WaitUntil(() => s.Text("actS1Value") == "34");
                Assert.Equal(Color.FromArgb(0xC0, 0x30, 0x30), ModeIcon(s));

                s.Mouse("btnPlay", "MouseDown");
                // Two seconds in, S1 to S5 read 31, FA, 53, 00, 00 and the icon is green; a second
                // press pauses, giving 32 and a yellow icon.
                FormSession.WaitUntil(() => s.Text("actPlayTimeS1") == "2");
                Assert.Equal("0", s.Text("actPlayTimeM1"));
                Assert.Equal(Color.FromArgb(0x30, 0xC0, 0x30), ModeIcon(s));
                Assert.Equal(new[] { "31", "FA", "53", "00", "00" },
                    new[] { "actS1Value", "actS2Value", "actS3Value", "actS4Value", "actS5Value" }.Select(s.Text));

                s.Mouse("btnPlay", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actS1Value") == "32");
                FormSession.WaitUntil(() => ModeIcon(s) == Color.FromArgb(0xC0, 0xC0, 0x30));
            }
        }

        [Fact]
        public void APlayerThatStopsAnsweringShowsTimeOutUntilItAnswersAgain()
        {
            using (FormSession s = new FormSession())
            {
                FormSession.WaitUntil(() => s.Text("actS1Value") == "34");
                try
                {
                    // The finally clears the variable even if the wait times out, so later tests
                    // get a player that answers.
                    Environment.SetEnvironmentVariable("BU94XX_NOANSWER", "1");
                    FormSession.WaitUntil(() => s.UI(() => s.Find("actError").Visible) && s.Text("actError") == "TIME OUT");
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BU94XX_NOANSWER", null);
                }
                // Once answers come back, the error label hides and play works again.
                FormSession.WaitUntil(() => !s.UI(() => s.Find("actError").Visible));
                s.Mouse("btnPlay", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actS1Value") == "31");
            }
        }

        [Fact]
        public void MediaShowsActiveMediumAndItsCounts()
        {
            using (FormSession s = new FormSession())
            {
                // The default media holds six files in three folders; both medium labels show, USB
                // active and SD grey.
                FormSession.WaitUntil(() => s.Text("actFileCount") == "00006");
                Assert.Equal("00003", s.Text("actFolderCount"));
                Assert.True(s.UI(() => s.Find("actMediaUSB").Visible && s.Find("actMediaSD").Visible));
                Assert.Equal(Active, LabelColor(s, "actMediaUSB"));
                Assert.Equal(Disabled, LabelColor(s, "actMediaSD"));
            }
        }

        [Fact]
        public void MediumWithoutTracksIsNotShown()
        {
            // A media file with only an SD track leaves USB with no tracks, so the USB label is
            // hidden and SD is active.
            using (FormSession s = new FormSession(media: "SD|Only|01 One.mp3|MP3|60|UTF-8|One|Two|Three\n"))
            {
                FormSession.WaitUntil(() => s.Text("actFileCount") == "00001");
                Assert.False(s.UI(() => s.Find("actMediaUSB").Visible));
                Assert.Equal(Active, LabelColor(s, "actMediaSD"));
            }
        }

        [Fact]
        public void TrackInfoIsDecodedInEveryTagEncoding()
        {
            using (FormSession s = new FormSession())
            {
                s.Mouse("btnPlay", "MouseDown");
                // The default tracks in play order, each with the format label that must be the
                // only active one; they cover Latin accented text and Japanese text.
                string[][] tracks =
                {
                    new[] { "Jazz", "01 Blue Night.mp3", "Blue Night", "The Quartet", "Evening Set", "actFormatMP3" },
                    new[] { "Jazz", "02 Morning.mp3", "Café Lumière", "Élodie", "Matinée", "actFormatMP3" },
                    new[] { "J-Pop", "01 桜.mp3", "桜の歌", "山田花子", "春の日", "actFormatMP3" },
                    new[] { "J-Pop", "02 夜明け.wma", "夜明け", "佐藤健", "朝", "actFormatWMA" },
                    new[] { "J-Pop", "03 海.m4a", "海の声", "鈴木一郎", "夏の記録", "actFormatAAC" },
                };
                foreach (string[] t in tracks)
                {
                    FormSession.WaitUntil(() => s.Text("actCurrentFile") == t[1]);
                    Assert.Equal(t.Take(5), new[] { "actCurrentFolder", "actCurrentFile", "actTitle", "actArtist", "actAlbum" }.Select(s.Text));
                    Assert.Equal(Active, LabelColor(s, t[5]));
                    Assert.Equal(2, new[] { "actFormatMP3", "actFormatWMA", "actFormatAAC" }.Count(f => LabelColor(s, f) == Disabled));
                    // FF steps to the next track, which the next pass waits for.
                    s.Click("btnFF");
                }
            }
        }
    }
}
