using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CustomControls;
using Xunit;

namespace BELRETO.Tests
{
    /// <summary>
    /// The window's controls driving the player stand-in, checked on what the player reports
    /// back or on its trace.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Presses play and waits for S1 to show the playing status, 31 by default; the MODE3
        /// player reports 11 instead.
        /// </summary>
        private static void Play(FormSession s, string status = "31")
        {
            s.Mouse("btnPlay", "MouseDown");
            FormSession.WaitUntil(() => s.Text("actS1Value") == status);
        }

        private static bool Checked(FormSession s, string radio)
        {
            return s.UI(() => ((ImageRadioButton)s.Find(radio)).Checked);
        }

        /// <summary>
        /// Turns a volume label such as "-28db" into -28, so held presses can be compared against a
        /// limit.
        /// </summary>
        private static int Db(FormSession s, string label)
        {
            return int.Parse(s.Text(label).Replace("db", ""));
        }

        [Fact]
        public void PlayPauseResumeAndStop()
        {
            using (FormSession s = new FormSession())
            {
                Play(s);
                string trace = s.Trace();
                // The 5400 command must be in the trace no later than the first 5001; if 5001 is
                // missing, the upper bound is -1 and the check fails too.
                Assert.InRange(trace.IndexOf("CMD 5400\n"), 0, trace.IndexOf("CMD 5001\n"));

                // A second press on play pauses (32), and a third plays again.
                s.Mouse("btnPlay", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actS1Value") == "32");
                Play(s);

                s.Mouse("btnStop", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actS1Value") == "34");
            }
        }

        [Fact]
        public void FastForwardAndBackSkipOnAShortPressAndSeekWhileHeld()
        {
            using (FormSession s = new FormSession())
            {
                Play(s);
                // Click is a short press that steps a whole file forward or back.
                s.Click("btnFF");
                FormSession.WaitUntil(() => s.Text("actCurrentFile") == "02 Morning.mp3");
                s.Click("btnFB");
                FormSession.WaitUntil(() => s.Text("actCurrentFile") == "01 Blue Night.mp3");
                s.WaitTrace("CMD 55010100");
                s.WaitTrace("CMD 55020100");

                // Held without release, FF seeks: S5 shows 04 and the icon turns blue. Letting go
                // returns S5 to 00, and the final check shows the file is unchanged after both
                // seeks.
                s.Mouse("btnFF", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actS5Value") == "04");
                FormSession.WaitUntil(() => ScreenTests.ModeIcon(s) == Color.FromArgb(0x30, 0x30, 0xC0));
                s.Mouse("btnFF", "MouseUp");
                FormSession.WaitUntil(() => s.Text("actS5Value") == "00");

                s.Mouse("btnFB", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actS5Value") == "08");
                FormSession.WaitUntil(() => ScreenTests.ModeIcon(s) == Color.FromArgb(0xC0, 0x30, 0xC0));
                s.Mouse("btnFB", "MouseUp");
                FormSession.WaitUntil(() => s.Text("actS5Value") == "00");
                Assert.Equal("01 Blue Night.mp3", s.Text("actCurrentFile"));
            }
        }

        [Fact]
        public void FolderAndTenJumpsAndDeviceChange()
        {
            using (FormSession s = new FormSession())
            {
                Play(s);
                // Folder plus moves to J-Pop, and folder minus comes back to Jazz's first file.
                s.Mouse("btnFolderP", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actCurrentFolder") == "J-Pop");
                s.Mouse("btnFolderM", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actCurrentFile") == "01 Blue Night.mp3");
                // With the default media, the ten jumps land on 03 海.m4a and then back on 01 Blue
                // Night.mp3.
                s.Mouse("btn10P", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actCurrentFile") == "03 海.m4a");
                s.Mouse("btn10M", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actCurrentFile") == "01 Blue Night.mp3");

                // A device change turns the icon cyan, switches to the Classic folder with its two
                // files, and greys the USB label.
                s.Mouse("btnDeviceChange", "MouseDown");
                FormSession.WaitUntil(() => ScreenTests.ModeIcon(s) == Color.FromArgb(0x30, 0xC0, 0xC0));
                FormSession.WaitUntil(() => s.Text("actCurrentFolder") == "Classic" && s.Text("actCurrentFile") == "01 Prelude.mp3");
                FormSession.WaitUntil(() => s.Text("actFileCount") == "00002");
                Assert.Equal(ColorTranslator.FromHtml("#606060"), s.UI(() => ((ActiveLabel)s.Find("actMediaUSB")).ForeColor));
                // The loop waits for each command in turn but does not check their order in the
                // trace.
                foreach (string cmd in new[] { "55030100", "55040100", "55050100", "55060100", "5008" })
                {
                    s.WaitTrace("CMD " + cmd);
                }
            }

            // A player whose memory reports MODE3 keeps ID3 off and ignores the folder and 10 jumps.
            using (FormSession s = new FormSession(mode3: true))
            {
                s.WaitTrace("CMD 5D00BD84");
                Play(s, "11");
                FormSession.WaitUntil(() => s.Text("actCurrentFolder") == "Jazz");
                s.Mouse("btnFolderP", "MouseDown");
                s.Mouse("btn10P", "MouseDown");
                // No command is expected here, so a fixed second gives the presses time to reach
                // the trace if they were sent; the prefixes match any argument bytes.
                Thread.Sleep(1000);
                Assert.DoesNotContain("CMD 5601", s.Trace());
                Assert.DoesNotContain("CMD 5503", s.Trace());
                Assert.DoesNotContain("CMD 5505", s.Trace());
            }
        }

        [Fact]
        public void PlayVolumeStepsRepeatsAndFollowsTheBar()
        {
            using (FormSession s = new FormSession())
            {
                // One click raises the play volume from its start value of -30db to -28db.
                s.Click("btnVolumeUp");
                Assert.Equal("-28db", s.Text("actPlayVolume"));
                s.WaitTrace("CMD 5311");

                // Holding down repeats steps until the volume reaches -40db or lower; the same
                // value half a second after release shows the repeat stops on MouseUp.
                s.Mouse("btnVolumeDown", "MouseDown");
                FormSession.WaitUntil(() => Db(s, "actPlayVolume") <= -40);
                s.Mouse("btnVolumeDown", "MouseUp");
                int held = Db(s, "actPlayVolume");
                Thread.Sleep(500);
                Assert.Equal(held, Db(s, "actPlayVolume"));

                // On the bar, the press at x 26 sets -52db at once; dragging to x 51 and releasing
                // ends at -42db.
                s.Mouse("volPlayVolume", "MouseDown", 26, 5);
                Assert.Equal("-52db", s.Text("actPlayVolume"));
                s.Mouse("volPlayVolume", "MouseMove", 51, 5);
                s.Mouse("volPlayVolume", "MouseUp", 51, 5);
                Assert.Equal("-42db", s.Text("actPlayVolume"));
                s.WaitTrace("CMD 530A");
            }
        }

        [Fact]
        public void TrickPlayVolumeStepsRepeatsAndFollowsTheBar()
        {
            using (FormSession s = new FormSession())
            {
                // Trick-play volume starts at -4db, so one click down gives -6db. Holding up
                // repeats to 0db, and a click at x 19 on the bar gives -28db, each with its own
                // command.
                s.Click("btnTrickPlayVolumeDown");
                Assert.Equal("-6db", s.Text("actTrickPlayVolume"));
                s.WaitTrace("CMD 5B010300");

                s.Mouse("btnTrickPlayVolumeUp", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actTrickPlayVolume") == "0db");
                s.Mouse("btnTrickPlayVolumeUp", "MouseUp");
                s.WaitTrace("CMD 5B010000");

                s.Click("volTrickPlayVolume", 19, 5);
                Assert.Equal("-28db", s.Text("actTrickPlayVolume"));
                s.WaitTrace("CMD 5B010E00");
            }
        }

        [Fact]
        public void TrickPlaySliderSendsTheComputedOrTheThemesTimes()
        {
            using (FormSession s = new FormSession())
            {
                // Each slider position must send its whole command line, so a different last byte
                // fails the wait.
                s.Click("sldTrickPlay", 85, 5);
                s.WaitTrace("CMD 5B002C013408");
                s.Click("sldTrickPlay", 125, 5);
                s.WaitTrace("CMD 5B00C8007017");
            }
        }

        [Fact]
        public void EqualizerBassAndPlayModeGroupsSendTheirCommands()
        {
            using (FormSession s = new FormSession())
            {
                // Bass Low sends 520A with Jazz but 520B with Rock, while High sends 520F both
                // times.
                s.Click("rdoEquJazz");
                s.WaitTrace("CMD 5202");
                s.Click("rdoBassLow");
                s.WaitTrace("CMD 520A");
                s.Click("rdoBassHigh");
                s.WaitTrace("CMD 520F");
                s.Click("rdoPlaymodeRandom");
                FormSession.WaitUntil(() => s.Text("actS4Value") == "04");

                // The start shows the player's setting: ROCK with bass LOW (0B), and bass HIGH (0F).
                MethodInfo initScreen = typeof(Form1).GetMethod("InitScreen", BindingFlags.NonPublic | BindingFlags.Instance);
                // After Rock with bass Low is sent, InitScreen is run again on the UI thread
                // through reflection, because it is private; it must leave Rock and Low checked.
                s.Click("rdoBassLow");
                s.Click("rdoEquRock");
                s.WaitTrace("CMD 520B");
                s.UI(() => initScreen.Invoke(s.Form, null));
                Assert.True(Checked(s, "rdoEquRock") && Checked(s, "rdoBassLow"));
                // 520F is already in the trace from the first High click, so only text after this
                // length counts as the new send.
                int seen = s.Trace().Length;
                s.Click("rdoBassHigh");
                FormSession.WaitUntil(() => s.Trace().Substring(seen).Contains("CMD 520F\n"));
                s.UI(() => initScreen.Invoke(s.Form, null));
                Assert.True(Checked(s, "rdoBassHigh"));
            }
        }

        [Fact]
        public void ClickingATrackLabelTogglesItsScrolling()
        {
            using (FormSession s = new FormSession())
            {
                Play(s);
                FormSession.WaitUntil(() => s.Text("actTitle") == "Blue Night");
                ActiveLabel title = (ActiveLabel)s.Find("actTitle");
                // A click starts the scroll at once; a second click must bring it back to Normal
                // within 500 ms.
                s.Mouse("actTitle", "MouseClick");
                Assert.Equal(ActiveLabel.StatusValue.Scroll, title.Status);
                s.Mouse("actTitle", "MouseClick");
                FormSession.WaitUntil(() => title.Status == ActiveLabel.StatusValue.Normal, 500);
            }
        }

        [Fact]
        public void ATrackTextWiderThanItsLabelScrollsByItself()
        {
            // One Shift_JIS track, whose title is far wider than the label, in a USB folder of its
            // own.
            using (FormSession s = new FormSession(media: "USB|Long|01 Long.mp3|MP3|200|SHIFT_JIS|春の海辺で聴いた遠い日の歌と夏の終わりに見た星空の記憶|A|B\n"))
            {
                Play(s);
                FormSession.WaitUntil(() => s.Text("actTitle").StartsWith("春の海辺"));
                ActiveLabel title = (ActiveLabel)s.Find("actTitle");
                // Nothing is clicked; the label must start scrolling on its own within 6.5
                // seconds.
                FormSession.WaitUntil(() => title.Status == ActiveLabel.StatusValue.Scroll, 6500);
            }
        }

        [Fact]
        public void MenuOpensAndItsExitItemStopsThePlayerAndEndsTheProgram()
        {
            using (FormSession s = new FormSession())
            {
                Play(s);
                // The menu is the private contextMenuStrip1, read by reflection; its third item
                // ends the program, and that must also send the 5003 command that stop sends.
                s.Mouse("btnBranoria", "MouseClick");
                FieldInfo field = typeof(Form1).GetField("contextMenuStrip1", BindingFlags.NonPublic | BindingFlags.Instance);
                ContextMenuStrip menu = (ContextMenuStrip)field.GetValue(s.Form);
                FormSession.WaitUntil(() => s.UI(() => menu.Visible));

                s.UI(() => menu.Items[2].PerformClick());
                Assert.True(s.WaitEnd());
                s.WaitTrace("CMD 5003");
            }
        }

        [Fact]
        public void DraggingTheBackgroundMovesTheWindow()
        {
            using (FormSession s = new FormSession())
            {
                // The whole drag runs in one UI call with the form capturing the mouse, so no move
                // of the real pointer can come between the press and the move.
                Point[] moved = s.UI(() =>
                {
                    Point from = s.Form.Location;
                    s.Form.Capture = true;
                    s.Mouse(s.Form, "MouseDown", 10, 10);
                    s.Mouse(s.Form, "MouseMove", 30, 25);
                    return new[] { from, s.Form.Location };
                });
                // Moving the pointer from (10,10) to (30,25) must shift the window by (20,15).
                Assert.Equal(new Point(moved[0].X + 20, moved[0].Y + 15), moved[1]);
            }
        }

        [Fact]
        public void ResumeStartsOffWithoutResBinAndOnPlaysTheSavedFileNearTheSavedPosition()
        {
            using (FormSession s = new FormSession())
            {
                // With res.bin deleted, resume starts Off. Stopping and then playing is a plain
                // 5001 start with no 5141 command, and exiting writes no res.bin.
                Assert.True(s.UI(() => ((ImageRadioButton)s.Find("rdoResumeOff")).Checked));
                Play(s);
                FormSession.WaitUntil(() => s.Text("actPlayTimeS1") == "2");
                s.Mouse("btnStop", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actS1Value") == "34");
                int stopped = s.Trace().Length;
                Play(s);
                Assert.Contains("CMD 5001\n", s.Trace().Substring(stopped));
                Assert.DoesNotContain("CMD 5141", s.Trace());
                Assert.True(s.Exit());
            }
            Assert.False(File.Exists("res.bin"));

            using (FormSession s = new FormSession())
            {
                // With resume On, exiting once the second file has reached 7 s must write res.bin.
                s.Click("rdoResumeOn");
                Play(s);
                s.Click("btnFF");
                FormSession.WaitUntil(() => s.Text("actPlayTimeS1") == "7" && s.Text("actCurrentFile") == "02 Morning.mp3");
                Assert.True(s.Exit());
            }
            Assert.True(File.Exists("res.bin"));

            // keepResume leaves that res.bin in place, so resume comes up On, and play sends 5148
            // and starts the saved file.
            using (FormSession s = new FormSession(keepResume: true))
            {
                Assert.True(s.UI(() => ((ImageRadioButton)s.Find("rdoResumeOn")).Checked));
                s.Mouse("btnPlay", "MouseDown");
                s.WaitTrace("CMD 5148");
                FormSession.WaitUntil(() => s.Text("actCurrentFile") == "02 Morning.mp3");
                // The digits roll over a moment after the file name; a plain start would show 0-2 s.
                FormSession.WaitUntil(() => int.Parse(s.Text("actPlayTimeS10") + s.Text("actPlayTimeS1")) >= 5, 2000);

                s.Mouse("btnStop", "MouseDown");
                FormSession.WaitUntil(() => s.Text("actS1Value") == "34");
                string trace = s.Trace();
                // The last READ 2A,5F09 must come before the first 5003 sent by the stop.
                Assert.InRange(trace.LastIndexOf("READ 2A,5F09\n"), 0, trace.IndexOf("CMD 5003\n"));
                // With resume Off again, the next play in the new trace text is a plain 5001 with
                // no 5141.
                s.Click("rdoResumeOff");
                int seen = s.Trace().Length;
                Play(s);
                Assert.Contains("CMD 5001\n", s.Trace().Substring(seen));
                Assert.DoesNotContain("CMD 5141", s.Trace().Substring(seen));
            }
        }
    }
}
