namespace USBComn
{
    /// <summary>
    /// Direct access address for setDirect: the 32-bit cluster chain and the 16-bit offset in it.
    /// </summary>
    public class AccessData
    {
        public uint Chain;
        public ushort Offset;
    }
}
