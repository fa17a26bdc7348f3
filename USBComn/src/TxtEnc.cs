/*
 * Picks the encoding of a tag's bytes when none is given. A UTF-16LE, UTF-16BE or UTF-8 byte-order
 * mark wins and is cut off through the ref parameter. Otherwise, data with any byte of 0x80 or
 * more must decode as strict UTF-8, and failing that every byte must fit the Shift_JIS single or
 * lead-plus-trail pattern. Null means nothing fit.
 */
using System.Text;

namespace USBComn
{
    /// <summary>
    /// ID3タグのエンコードが指定されていない場合に、バイト列からエンコードを判定する
    /// </summary>
    public class TxtEnc
    {
        /// <summary>
        /// A UTF-16LE, UTF-16BE or UTF-8 byte-order mark gives that encoding and is removed from
        /// the array. Otherwise valid UTF-8 holding multi-byte characters gives UTF-8, and valid
        /// Shift_JIS gives Shift_JIS. Anything else gives null.
        /// </summary>
        public Encoding SetFromByteArray(ref byte[] data)
        {
            if (StartsWith(data, 0xFF, 0xFE))
            {
                data = Skip(data, 2);
                return Encoding.Unicode;
            }
            if (StartsWith(data, 0xFE, 0xFF))
            {
                data = Skip(data, 2);
                return Encoding.BigEndianUnicode;
            }
            if (StartsWith(data, 0xEF, 0xBB, 0xBF))
            {
                data = Skip(data, 3);
                return Encoding.UTF8;
            }

            // Pure ASCII fails this test and falls through to the Shift_JIS check, which passes
            // every byte up to 0x7F, so "ABC" gives Shift_JIS.
            if (IsMultiByteUtf8(data))
            {
                return Encoding.UTF8;
            }
            if (IsShiftJis(data))
            {
                return Encoding.GetEncoding("shift_jis");
            }
            return null;
        }

        private static bool StartsWith(byte[] data, params byte[] bom)
        {
            if (data.Length < bom.Length)
            {
                return false;
            }
            for (int i = 0; i < bom.Length; i++)
            {
                if (data[i] != bom[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static byte[] Skip(byte[] data, int count)
        {
            // Skip is only called after StartsWith matched count bytes, so the length is never
            // negative.
            byte[] ret = new byte[data.Length - count];
            System.Array.Copy(data, count, ret, 0, ret.Length);
            return ret;
        }

        private static bool IsMultiByteUtf8(byte[] data)
        {
            bool multiByte = false;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] >= 0x80)
                {
                    multiByte = true;
                    break;
                }
            }
            if (!multiByte)
            {
                return false;
            }

            try
            {
                // With throwOnInvalidBytes set, a bad sequence such as a lone trailing 0xC3 throws
                // instead of becoming U+FFFD, which is what lets the catch reject it.
                new UTF8Encoding(false, true).GetString(data);
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
            return true;
        }

        // 1バイト文字(00-7F, A1-DF)と、先行バイト(81-9F, E0-FC)+後続バイト(40-7E, 80-FC)の並びだけなら Shift_JIS
        private static bool IsShiftJis(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                if (b <= 0x7F || (b >= 0xA1 && b <= 0xDF))
                {
                    continue;
                }
                if (!((b >= 0x81 && b <= 0x9F) || (b >= 0xE0 && b <= 0xFC)) || i + 1 >= data.Length)
                {
                    return false;
                }
                // The pre-increment also moves the loop past the trail, so a trail such as 0x81 is
                // never rechecked as a lead; 81 40 passes and 81 7F fails.
                byte trail = data[++i];
                if (trail < 0x40 || trail == 0x7F || trail > 0xFC)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
