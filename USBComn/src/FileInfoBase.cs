namespace USBComn
{
    /// <summary>
    /// Base of the file and folder records read from the device.
    /// </summary>
    public class FileInfoBase
    {
        public FileInfoBase(byte[] b)
        {
        }

        public bool IsFolder;
    }
}
