/*
 * Pins down behaviour of the USBComn library: text encoding detection, the word swap and NUL cut
 * of file name buffers, the resume file, device reads through Fx2Communication, stopping the
 * controller, and merging in the command queue.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using USBComn;
using Xunit;

namespace BELRETO.Tests
{
    /// <summary>
    /// The rules of the device library that the jobs rest on.
    /// </summary>
    public class UsbComnTests
    {
        /// <summary>
        /// SetFromByteArray takes the array by ref and can replace it, which is how a byte order
        /// mark is dropped from b.
        /// </summary>
        private static Encoding Detect(ref byte[] b)
        {
            return new TxtEnc().SetFromByteArray(ref b);
        }

        [Fact]
        public void TxtEncChoosesTheTagEncoding()
        {
            byte[] b = { 0xFF, 0xFE, 0x41, 0x00 };
            Assert.Equal(Encoding.Unicode, Detect(ref b));
            Assert.Equal(new byte[] { 0x41, 0x00 }, b);

            b = new byte[] { 0xFE, 0xFF, 0x00, 0x41 };
            Assert.Equal(Encoding.BigEndianUnicode, Detect(ref b));
            Assert.Equal(new byte[] { 0x00, 0x41 }, b);

            b = new byte[] { 0xEF, 0xBB, 0xBF, 0x41 };
            Assert.Equal(Encoding.UTF8, Detect(ref b));
            Assert.Equal(new byte[] { 0x41 }, b);

            b = Encoding.UTF8.GetBytes("Café\0\0");
            Assert.Equal(Encoding.UTF8, Detect(ref b));

            b = new byte[] { 0x8D, 0xF7, 0x41, 0x00 };
            Assert.Equal("shift_jis", Detect(ref b).WebName);

            // Plain ASCII is reported as shift_jis, not UTF-8, while the bytes 0x41, 0xE9 match
            // neither and give null.
            b = Encoding.ASCII.GetBytes("ABC");
            Assert.Equal("shift_jis", Detect(ref b).WebName);

            b = new byte[] { 0x41, 0xE9 };
            Assert.Null(Detect(ref b));
        }

        [Fact]
        public void NameBufferIsReadAsWordSwappedUtf16UpToNul()
        {
            // The second argument counts 16-bit words to swap: 2 swaps (1,2) and (3,4) and leaves
            // 5 and 6 as they are; 32 covers all of the 64-byte buffer.
            Assert.Equal(new byte[] { 2, 1, 4, 3, 5, 6 }, Util.ByteReverse(new byte[] { 1, 2, 3, 4, 5, 6 }, 2));

            byte[] buffer = new byte[64];
            Encoding.Unicode.GetBytes("桜A\0X").CopyTo(buffer, 0);
            // After the swap the name decodes up to the first NUL, so X is dropped; empty and null
            // input both give an empty string.
            Assert.Equal("桜A", Util.ConvOdenFileName(Util.ByteReverse(buffer, 32)));
            Assert.Equal("", Util.ConvOdenFileName(new byte[0]));
            Assert.Equal("", Util.ConvOdenFileName(null));
        }

        [Fact]
        public void ResumeFileRoundTripsThroughTheController()
        {
            OdenControler controler = new OdenControler();
            string file = Path.GetTempFileName();
            // Deleting the fresh temp file makes the first load see a missing file, which gives
            // null.
            File.Delete(file);
            byte[] block = Enumerable.Range(1, 42).Select(i => (byte)i).ToArray();

            Assert.Null(controler.ResumeLoad(file));
            controler.ResumeSave(file, block);
            Assert.Equal(block, controler.ResumeLoad(file));

            // A file one byte shorter than the 42-byte block is not accepted.
            File.WriteAllBytes(file, new byte[41]);
            Assert.Null(controler.ResumeLoad(file));
            File.Delete(file);
        }

        [Fact]
        public void DeviceReadsOfMemoryAndClustersAskForTheirAddressAndCount()
        {
            Fx2Communication com = new Fx2Communication();
            com.open();
            Assert.Equal(1u, com.getMemory(0x84BD));
            Assert.Equal(4, com.getClust().Length);
            com.close();
        }

        [Fact]
        public void ControllerStopsWhenStoppedRightAfterStart()
        {
            Fx2Communication com = new Fx2Communication();
            com.open();
            OdenControler controler = new OdenControler();
            controler.Init(com);
            for (int i = 0; i < 20; i++)
            {
                // Each start and stop pair runs on a task so that a hang fails after 5 seconds
                // instead of blocking the run; the pair is repeated twenty times.
                Assert.True(Task.Run(() => { controler.Start(); controler.Stop(); }).Wait(5000));
            }
            com.close();
        }

        [Fact]
        public void QueueReplacesAPendingCommandInPlaceButAppendsEveryFB()
        {
            OdenCommandQue que = new OdenCommandQue();
            que.Add(new OdenCommand("cmdSETVOL", (byte)1));
            que.Add(new OdenCommand("cmdPlay", null));
            que.Add(new OdenCommand("cmdSETVOL", (byte)5));
            que.Add(new OdenCommand("cmdFB", true));
            que.Add(new OdenCommand("cmdFB", true));

            // The second SETVOL replaced the first in place, so it is still at the head with
            // parameter 5, ahead of Play; both FB commands stay, and GetFirst removes the head and
            // gives null once empty.
            OdenCommand first = que.GetFirst();
            Assert.Equal("cmdSETVOL", first.Command);
            Assert.Equal(new object[] { (byte)5 }, first.Parameter);
            Assert.Null(que.GetFirst().Parameter);
            Assert.Equal("cmdFB", que.GetFirst().Command);
            Assert.Equal("cmdFB", que.GetFirst().Command);
            Assert.Null(que.GetFirst());
        }
    }
}
