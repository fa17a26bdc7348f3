/*
 * Defines the bit masks used to unpack the device's status bytes, with one enum per byte. It also
 * defines the codec values that the two-bit play field of status byte 5 is compared against, and
 * the tag text encoding codes.
 */
namespace USBComn
{
    /// <summary>
    /// These values line up with STS5_WMAPLAY_BITS, which keeps bits 4 and 5 unshifted.
    /// </summary>
    public enum CODEC_ID
    {
        CODEC_ID_MP3 = 0x00,
        CODEC_ID_WMA = 0x10,
        CODEC_ID_AAC = 0x20,
    };

    /// <summary>
    /// Each member is a single-bit mask applied to status byte 0. GetStatus turns each result into
    /// 0 or 1.
    /// </summary>
    public enum STS1
    {
        STS1_ERROR = 0x80,
        STS1_SEARCH = 0x40,
        STS1_SEL_ID3 = 0x20,
        STS1_SEL_TOC = 0x10,
        STS1_DEC_ERR = 0x08,
        STS1_STOP = 0x04,
        STS1_PAUSE = 0x02,
        STS1_PLAY = 0x01,
    };

    public enum STS2
    {
        STS2_USBINS = 0x80,
        STS2_SDINS = 0x40,
        STS2_USBFILE = 0x20,
        STS2_SDFILE = 0x10,
        STS2_MDEVUSB = 0x08,
        STS2_MDEVSD = 0x04,
        STS2_PDEVUSB = 0x02,
        STS2_PDEVSD = 0x01,

    };

    public enum STS3
    {
        STS3_BUSY = 0x80,
        STS3_MCHNG = 0x40,
        STS3_ID3READY = 0x10,
        STS3_ID3RSID1 = 0x08,
        STS3_ID3RSID2 = 0x04,
        STS3_TINFUSB = 0x02,
        STS3_TINFSD = 0x01,
    };

    public enum STS4
    {
        STS4_ANAEND = 0x80,
        STS4_FOLINF = 0x40,
        STS4_FOLFULL = 0x20,
        STS4_FILEINF = 0x10,
        STS4_FILEFULL = 0x08,

        /// <summary>
        /// This has the same value as STS4_FILEFULL, so both names test bit 3.
        /// </summary>
        STS4_RPT_OFF = STS4_FILEFULL,      // 8
        STS4_RANDOM = 0x04,
        STS4_REP1 = 0x02,
        STS4_REPFOL = 0x01,
    };

    public enum STS5
    {
        STS5_12MOUT = 0x80,
        STS5_WDT_RFLG = 0x40,
        /// <summary>
        /// This is a two-bit field, not a flag, and it is masked without shifting.
        /// </summary>
        STS5_WMAPLAY_BITS = 0x30,
        STS5_FBP = 0x08,
        STS5_FFP = 0x04,
        STS5_MEMOP = 0x02,
        STS5_RES_ERR = 0x01,
    };

    /// <summary>
    /// TXTをエンコードするエンコード
    /// </summary>
    public enum TagEncode
    {
        ISO8859_1 = 0x00,
        UTF16LE_BOM = 0x01,
        UTF16BE = 0x02,
        UTF8 = 0x03,
        UTF16LE = 0x49,
    }
}
