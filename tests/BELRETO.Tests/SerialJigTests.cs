/*
 * Checks the serial player commands end to end against a jig process found by walking up from the
 * test output directory, and checks that ComSetting saves, loads and validates. The transport test
 * starts the jig with a link path, waits for its first output line, and opens SerialCommunication
 * on that path. It then checks version, status, file name and resume, and freezes the jig to see a
 * read fail rather than hang. The settings test uses a temporary file to round-trip three fields
 * and to see a short file and a missing file handled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using USBComn;
using Xunit;

namespace BELRETO.Tests
{
    /// <summary>
    /// The serial transport against the jig stand-in (stubs/bu94xx/bu94xx-jig on a
    /// pseudo-terminal; libttylines.so on LD_PRELOAD gives it modem lines), and ComSetting.
    /// </summary>
    public class SerialJigTests
    {
        /// <summary>
        /// Climbs one parent at a time from the test's base directory until an ancestor holds the
        /// jig executable; if none does, dir ends up null and the lookup throws.
        /// </summary>
        private static string Jig()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "bu94xx", "bu94xx-jig")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", "bu94xx", "bu94xx-jig");
        }

        /// <summary>
        /// Reads the current file id from play info bytes 2 and 3, low byte first: bytes 0x02, 0x00
        /// give 2, and 0x34, 0x12 give 0x1234.
        /// </summary>
        private static int FileId(SerialCommunication com)
        {
            byte[] info = com.getPlayInfo();
            return info[2] | info[3] << 8;
        }

        [Fact]
        public void SerialTransportDrivesThePlayerThroughTheJig()
        {
            string link = Path.Combine(Path.GetTempPath(), "bu94xx-jig-test");
            ProcessStartInfo start = new ProcessStartInfo(Jig(), link);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process jig = Process.Start(start))
            {
                try
                {
                    // Blocks until the jig prints its first line, which the test takes as the sign
                    // that the link can be opened.
                    jig.StandardOutput.ReadLine();
                    ComSetting setting = new ComSetting();
                    setting.port = link;
                    SerialCommunication com = new SerialCommunication(setting);
                    com.open();

                    Assert.Equal(new byte[] { 0x12 }, com.getVersion());
                    Assert.Equal(0x04, com.getStatus()[0]);
                    com.cmdPlay();
                    com.cmdFF(true);
                    Assert.Equal(0x01, com.getStatus()[0]);
                    Assert.Equal("02 Morning.mp3", Util.ConvOdenFileName(com.getFileName()));

                    // Saves the position, moves to another file so the id is no longer 2, then
                    // restores and resumes, which must bring back file 2.
                    byte[] resume = com.getResumeInfo();
                    com.cmd10Plus(true);
                    Assert.NotEqual(2, FileId(com));
                    com.setResumeInfo(resume);
                    com.cmdPlayResume();
                    Assert.Equal(2, FileId(com));

                    // A jig that stops answering ends the read with an error instead of a hang.
                    Process.Start("kill", "-STOP " + jig.Id).WaitForExit();
                    Task<byte[]> read = Task.Run(() => com.getStatus());
                    // WaitOne returns false if the read is still running after 15 seconds, so the
                    // assertion needs the read both finished and faulted.
                    bool ended = ((IAsyncResult)read).AsyncWaitHandle.WaitOne(15000);
                    Process.Start("kill", "-CONT " + jig.Id).WaitForExit();
                    Assert.True(ended && read.IsFaulted);
                    com.close();
                }
                finally
                {
                    // Runs even when an assertion throws, so no jig process outlives the test.
                    jig.Kill();
                }
            }
        }

        [Fact]
        public void ComSettingSavesLoadsAndRejectsBadSettings()
        {
            string file = Path.GetTempFileName();
            ComSetting saved = new ComSetting();
            saved.port = "/dev/ttyUSB0";
            saved.baudrate = "9600";
            saved.filename = "jig.log";
            Assert.True(saved.Save(file));

            ComSetting loaded = new ComSetting();
            Assert.True(loaded.Load(file));
            Assert.Equal(new[] { "/dev/ttyUSB0", "9600", "jig.log" }, new[] { loaded.port, loaded.baudrate, loaded.filename });
            Assert.True(loaded.isValid());
            loaded.baudrate = "fast";
            Assert.False(loaded.isValid());

            File.WriteAllText(file, "/dev/ttyUSB0\n");
            ComSetting shortFile = new ComSetting();
            Assert.True(shortFile.Load(file));
            Assert.False(shortFile.isValid());

            File.Delete(file);
            Assert.False(new ComSetting().Load(file));
        }
    }
}
