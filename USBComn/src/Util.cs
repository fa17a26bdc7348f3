using System.Text;

namespace USBComn
{
    /// <summary>
    /// Helpers for the text buffers the device sends. Internal, so that the program's
    /// CustomControls.Util stays the only public Util.
    /// </summary>
    internal class Util
    {
        /// <summary>
        /// Returns a copy of the data with the two bytes of each of the first count 16-bit words
        /// swapped. The device sends its text buffers word-swapped.
        /// </summary>
        public static byte[] ByteReverse(byte[] data, int count)
        {
            if (data == null)
            {
                return null;
            }

            byte[] ret = (byte[])data.Clone();
            for (int i = 0; i < count && i * 2 + 1 < ret.Length; i++)
            {
                ret[i * 2] = data[i * 2 + 1];
                ret[i * 2 + 1] = data[i * 2];
            }
            return ret;
        }

        /// <summary>
        /// Turns the 64-byte name buffer into a folder or file name: UTF-16LE once its words are
        /// swapped back, up to the first NUL. An empty or null buffer gives "".
        /// </summary>
        public static string ConvOdenFileName(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return "";
            }

            string name = Encoding.Unicode.GetString(ByteReverse(data, data.Length / 2));
            int end = name.IndexOf('\0');
            return end < 0 ? name : name.Substring(0, end);
        }
    }
}
