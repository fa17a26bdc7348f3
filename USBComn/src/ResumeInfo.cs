/*
 * Keeps a player's resume block: Parse stores the bytes read from the device, Save writes them to
 * a file, Load reads them back only when the file is exactly the block's size, and GetResumeData
 * hands the stored bytes back for sending.
 */
using System.IO;

namespace USBComn
{
    /// <summary>
    /// レジューム情報(機器から読み出した再生位置)の保存と読み込み
    /// </summary>
    public abstract class ResumeInfo
    {
        public abstract void Parse(byte[] data);

        public abstract void Save(string filename);

        /// <summary>
        /// Returns false when the file is missing or does not hold a valid resume block.
        /// </summary>
        public abstract bool Load(string filename);

        public abstract byte[] GetResumeData();
    }

    /// <summary>
    /// BU94XX のレジューム情報。機器の42バイトのブロックをそのままファイルに保存する。
    /// </summary>
    public class ResumeInfo_BU94XX : ResumeInfo
    {
        private const int RESUME_SIZE = 42;

        private byte[] resumeData;

        public override void Parse(byte[] data)
        {
            resumeData = data;
        }

        public override void Save(string filename)
        {
            File.WriteAllBytes(filename, resumeData);
        }

        public override bool Load(string filename)
        {
            if (!File.Exists(filename))
            {
                return false;
            }

            byte[] data = File.ReadAllBytes(filename);
            // A file of any other length, e.g. 41 or 43 bytes, is rejected, and the bytes held so
            // far stay as they were.
            if (data.Length != RESUME_SIZE)
            {
                return false;
            }

            resumeData = data;
            return true;
        }

        public override byte[] GetResumeData()
        {
            return resumeData;
        }
    }
}
