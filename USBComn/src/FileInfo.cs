/*
 * Describes a non-folder entry built from a raw byte record, taking the byte at index 6 as CODEC.
 */
namespace USBComn
{
    public class FileInfo : FileInfoBase
    {
        public FileInfo(byte[] b) :base(b)
        {
            IsFolder = false;
            m_CODEC = b[6];
        }

        private byte m_CODEC;
        public byte CODEC
        {
            get
            {
                return m_CODEC;
            }
        }
    }
}
