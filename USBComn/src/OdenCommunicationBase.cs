/*
 * Turns player operations into hex command strings and hands them to SendCommand, ReadCommand or
 * ReadName. In this class those transport methods and the status readers do nothing and return
 * null or 0, so a subclass supplies the port by overriding them, and the non-virtual methods build
 * on whatever they return. Write commands are bare hex codes followed by arguments as two-digit
 * uppercase bytes, mostly low byte first. Read commands put a hex byte count before the register.
 * Multi-byte results are decoded little-endian, and getMemory needs its three steps in order: set
 * the address, execute, then read the buffer.
 */
using System.Threading;

namespace USBComn
{
    /// <summary>
    /// The command methods and decoders are public and non-virtual, so a derived class changes
    /// behaviour only through the virtual methods and the protected command strings. Those strings
    /// are instance fields and can be reassigned per object.
    /// </summary>
    public class OdenCommunicationBase
    {
        public virtual bool CommandSetup(object source)
        {
            return true;
        }

        public virtual void open()
        {
        }

        public virtual void close()
        {
        }

        public virtual byte[] getStatus()
        {
            return null;
        }

        public virtual byte getStatus1()
        {
            return 0;
        }

        public virtual byte[] getAnyStatus(int getBytes, int offset)
        {
            return null;
        }

        public virtual int getVolume()
        {
            return 0;
        }

        public virtual byte getEqualizer()
        {
            return 0;
        }

        /// <summary>
        /// Packs the chain as its upper 16-bit half first and then its lower half, each half low
        /// byte first. Example: Chain 0x11223344 gives 22 11 44 33. Offset is two bytes, low byte
        /// first, and 12 hex characters follow the command.
        /// </summary>
        public void setDirect(AccessData addr)
        {
            string cmd = m_CMD_SET_DIRECT;
            byte[] buf = new byte[6];
            buf[0] = (byte)(addr.Chain >> 16 & 0xff);
            buf[1] = (byte)(addr.Chain >> 24 & 0xff);
            buf[2] = (byte)(addr.Chain & 0xff);
            buf[3] = (byte)(addr.Chain >> 8 & 0xff);
            buf[4] = (byte)(addr.Offset & 0xff);
            buf[5] = (byte)(addr.Offset >> 8 & 0xff);

            // With Chain 0x11223344 and Offset 0x0102 the buffer is 22 11 44 33 02 01, so the
            // command sent is "5900221144330201".
            cmd += getHex(buf, 0, 6);

            SendCommand(cmd);
        }

        public void getDirect()
        {
            SendCommand(m_CMD_GET_DIRECT);
        }

        public void playDirect()
        {
            SendCommand(m_CMD_PLAY_DIRECT);
        }

        public void getId3()
        {
            SendCommand(m_CMD_GET_ID3);
        }

        public byte[] getClust()
        {
            return ReadCommand(m_CMD_READ_CLUST);
        }

        public byte[] getFolderInfo()
        {
            return ReadCommand(m_CMD_READ_FOLDER_INFO);
        }

        public byte[] getFileInfo()
        {
            return ReadCommand(m_CMD_READ_FILE_INFO);
        }

        public byte[] getVersion()
        {
            return ReadCommand(m_CMD_READ_VERSION);
        }

        public void cmdPlay()
        {
            SendCommand(m_CMD_PLAY);
        }

        public void cmdPause()
        {
            SendCommand(m_CMD_PAUSE);
        }

        public void cmdStop()
        {
            SendCommand(m_CMD_STOP);
        }

        /// <summary>
        /// The flag only changes the third byte of the command, 01 when play is true and 00
        /// otherwise; the other move methods below follow the same rule.
        /// </summary>
        public void cmdFB(bool play)
        {
            if (play)
            {
                SendCommand(m_CMD_FB_PLAY);
            }
            else
            {
                SendCommand(m_CMD_FB);
            }
        }

        public void cmdFF(bool play)
        {
            if (play)
            {
                SendCommand(m_CMD_FF_PLAY);
            }
            else
            {
                SendCommand(m_CMD_FF);
            }
        }

        public void cmdFolderMinus(bool play)
        {
            if (play)
            {
                SendCommand(m_CMD_FOLDER_MINUS_PLAY);
            }
            else
            {
                SendCommand(m_CMD_FOLDER_MINUS);
            }
        }

        public void cmdFolderPlus(bool play)
        {
            if (play)
            {
                SendCommand(m_CMD_FOLDER_PLUS_PLAY);
            }
            else
            {
                SendCommand(m_CMD_FOLDER_PLUS);
            }
        }

        public void cmd10Minus(bool play)
        {
            if (play)
            {
                SendCommand(m_CMD_10_MINUS_PLAY);
            }
            else
            {
                SendCommand(m_CMD_10_MINUS);
            }
        }

        public void cmd10Plus(bool play)
        {
            if (play)
            {
                SendCommand(m_CMD_10_PLUS_PLAY);
            }
            else
            {
                SendCommand(m_CMD_10_PLUS);
            }
        }

        public void cmdPlayResume()
        {
            SendCommand(m_CMD_PLAY_RESUME);
        }

        public void cmdSelId3(bool sw)
        {
            if (sw)
            {
                SendCommand(m_CMD_SEL_ID3_ON);
            }
            else
            {
                SendCommand(m_CMD_SEL_ID3_OFF);
            }
        }

        public void cmdChangeDevice()
        {
            SendCommand(m_CMD_CHNG_DEV);
        }

        /// <summary>
        /// Nothing here records whether 55020200 or 55020300 went out last, so a caller that needs
        /// the FBP state keeps it itself; Commons.FxP has OFF and ON for such a status.
        /// </summary>
        public void cmdFBP(bool sw)
        {
            if (sw)
            {
                SendCommand(m_CMD_FBP_START);
            }
            else
            {
                SendCommand(m_CMD_FBP_STOP);
            }
        }

        public void cmdFFP(bool sw)
        {
            if (sw)
            {
                SendCommand(m_CMD_FFP_START);
            }
            else
            {
                SendCommand(m_CMD_FFP_STOP);
            }
        }

        public void cmdREPEAT()
        {
            SendCommand(m_CMD_REPEAT);
        }

        public void cmdRANDOM()
        {
            SendCommand(m_CMD_RANDOM);
        }

        public void cmdREPRAND(byte v)
        {
            // Sends the byte as two uppercase hex digits in the command, so 10 gives "540A".
            SendCommand(string.Format(m_CMD_REPRAND, v.ToString("X2")));
        }

        /// <summary>
        /// v = 31 sends "531F"; every byte value fits the two digits, so this command is always
        /// four characters.
        /// </summary>
        public void cmdSETVOL(byte v)
        {
            SendCommand(string.Format(m_CMD_SET_VOL, v.ToString("X2")));
        }

        /// <summary>
        /// Only the low 16 bits of each time are sent, low byte first. Example: playTime 0x1234 and
        /// skipTime 5 give "5B00" + "3412" + "0500".
        /// </summary>
        public void cmdSETRPM(int playTime, int skipTime)
        {
            byte pl = (byte)(playTime & 0xFF);
            byte ph = (byte)(playTime >> 8 & 0xFF);
            byte sl = (byte)(skipTime & 0xFF);
            byte sh = (byte)(skipTime >> 8 & 0xFF);

            // Higher bits are dropped and negative values wrap, because the masks keep only the
            // low byte of each shifted value. playTime 0x12345 goes out as 45 23, and -1 as FF FF.
            SendCommand(string.Format(m_CMD_SET_RPM, pl.ToString("X2"), ph.ToString("X2"), sl.ToString("X2"), sh.ToString("X2")));
        }

        /// <summary>
        /// A negative level prints in full 32-bit two's-complement width, so -1 gives
        /// "5B01FFFFFFFF00".
        /// </summary>
        public void cmdSETRPMATTENUATE(int attenuateLevel)
        {
            // "X2" is a minimum width, so a level above 0xFF yields more than two digits and makes
            // the command longer.
            SendCommand(string.Format(m_CMD_SET_RPM_ATTENUATE, attenuateLevel.ToString("X2")));
        }

        public void cmdEQOFF()
        {
            SendCommand(m_CMD_EQ_OFF);
        }

        public void cmdEQPOPS()
        {
            SendCommand(m_CMD_EQ_POPS);
        }

        public void cmdEQJAZZ()
        {
            SendCommand(m_CMD_EQ_JAZZ);
        }

        public void cmdEQROCK()
        {
            SendCommand(m_CMD_EQ_ROCK);
        }

        public void cmdEQCLASSIC()
        {
            SendCommand(m_CMD_EQ_CLASSIC);
        }

        public void cmdEQRnB()
        {
            SendCommand(m_CMD_EQ_RnB);
        }

        public void cmdEQBOOSTOFF()
        {
            SendCommand(m_CMD_EQ_BOOST_OFF);
        }

        public void cmdEQBASSBOOST1()
        {
            SendCommand(m_CMD_EQ_BASS_BOOST_1);
        }

        public void cmdEQPOPSBOOST()
        {
            SendCommand(m_CMD_EQ_POPS_BOOST);
        }

        public void cmdEQJAZZBOOST()
        {
            SendCommand(m_CMD_EQ_JAZZ_BOOST);
        }

        public void cmdEQROCKBOOST()
        {
            SendCommand(m_CMD_EQ_ROCK_BOOST);
        }

        public void cmdEQCLASSICBOOST()
        {
            SendCommand(m_CMD_EQ_CLASSIC_BOOST);
        }

        public void cmdEQRnBBOOST()
        {
            SendCommand(m_CMD_EQ_RnB_BOOST);
        }

        public void cmdEQBASSBOOST2()
        {
            SendCommand(m_CMD_EQ_BASS_BOOST_2);
        }

        public void cmdSELTOC()
        {
            SendCommand(m_CMD_SEL_TOC);
        }

        public virtual byte[] getPlayInfo()
        {
            return null;
        }

        public virtual byte[] ReloadPlayInfo()
        {
            return null;
        }

        public virtual byte getEncode()
        {
            return 0;
        }

        public virtual byte getPrecom()
        {
            return 0;
        }

        /// <summary>
        /// ReadName gets the bare register, 5F04 here, rather than the "40,5F04" read form among
        /// the fields, so the override decides how the name is fetched. 40 hex is 64 bytes, the
        /// buffer size USBComn.Util.ConvOdenFileName decodes.
        /// </summary>
        public byte[] getId3Title()
        {
            return ReadName(m_CMD_EXEC_READ_ID3_TITLE);
        }

        public byte[] getId3Artist()
        {
            return ReadName(m_CMD_EXEC_READ_ID3_ARTIST);
        }

        public byte[] getId3Album()
        {
            return ReadName(m_CMD_EXEC_READ_ID3_ALBUM);
        }

        public byte[] getFileName()
        {
            return ReadName(m_CMD_EXEC_READ_FILE_NAME);
        }

        public byte[] getFolderName()
        {
            return ReadName(m_CMD_EXEC_READ_FOLDER_NAME);
        }

        public byte[] getUsbFolFileCount()
        {
            // Taking the first argument as the start, as the two counters below do, these 6 bytes
            // hold the 2-byte folder count at 16 and the 4-byte file count at 18, so one read
            // returns both.
            return getAnyStatus(16, 0x6);
        }

        /// <summary>
        /// The folder count is a 16-bit value, low byte first. Example: 0x0A,0x01 gives 266.
        /// </summary>
        public int getUsbFolderCount()
        {
            // The argument order follows the override in SerialCommunication, offset first and
            // then byte count.
            byte[] ret = getAnyStatus(16, 0x2);

            // Throws if the read returns fewer than 2 bytes, and a null return also throws here.
            return (ret[1] << 8) | ret[0];
        }

        public int getUsbFileCount()
        {
            byte[] ret = getAnyStatus(18, 0x4);

            // A 32-bit value, low byte first. Example: 10,00,01,00 gives 0x00010010 = 65552.
            return (ret[3] << 24) | (ret[2] << 16) | (ret[1] << 8) | ret[0];
        }

        /// <summary>
        /// The SD counters use the same layout six bytes further on: the folder count at 22 and the
        /// file count at 24, both covered by this one 6-byte read.
        /// </summary>
        public byte[] getSdFolFileCount()
        {
            return getAnyStatus(22, 0x6);
        }

        public int getSdFolderCount()
        {
            byte[] ret = getAnyStatus(22, 0x2);

            return (ret[1] << 8) | ret[0];
        }

        /// <summary>
        /// The result is an int, so a top byte of 0x80 or more comes out negative: FF FF FF FF
        /// gives -1. The same holds for getUsbFileCount.
        /// </summary>
        public int getSdFileCount()
        {
            byte[] ret = getAnyStatus(24, 0x4);

            return (ret[3] << 24) | (ret[2] << 16) | (ret[1] << 8) | ret[0];
        }

        protected virtual byte[] ReadName(string cmd)
        {
            return null;
        }

        /// <summary>
        /// Sets the address, runs the memory operation, then reads it back. The 10 ms pauses give
        /// the jig time between steps.
        /// </summary>
        public uint getMemory(ushort addr)
        {
            byte[] addrb = new byte[2];

            addrb[0] = (byte)(addr & 0xFF);
            addrb[1] = (byte)(addr >> 8 & 0xFF);

            // addr 0x1234 is split into 34 12, so the command is "5D003412".
            string cmd = string.Format(m_CMD_SET_MEMOP, getHex(addrb, 0, 2));

            SendCommand(cmd);
            // Each call blocks its thread for at least 20 ms in these two sleeps, on top of the
            // transfers.
            Thread.Sleep(10);
            SendCommand(m_CMD_EXEC_MEMOP);
            Thread.Sleep(10);
            // Reading 56 34 12 9A gives 0x123456; the fourth byte of the 4-byte read is dropped.
            byte[] rtn = ReadCommand(m_CMD_BUFF_READ_MEM);

            // Only the first three bytes are used, low byte first, so the result never exceeds
            // 0xFFFFFF.
            return (uint)(rtn[0] | rtn[1] << 8 | rtn[2] << 16);
        }

        /// <summary>
        /// Each byte becomes two uppercase digits in array order, so {0x0A, 0xFF} gives "0AFF". A
        /// count of 0 gives "", and a range running past the end of b throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string getHex(byte[] b, int index, int count)
        {
            string s = "";

            for (int i = 0; i < count; i++)
            {
                s += b[index + i].ToString("X2");
            }

            return s;
        }

        public virtual byte[] getResumeInfo()
        {
            return null;
        }

        public virtual void setResumeInfo(byte[] dat)
        {
        }

        public virtual void SendCommand(string cmd)
        {
        }

        /// <summary>
        /// getClust, getVersion and the other read wrappers return this array unchanged, but
        /// getMemory indexes it directly, so an override must return at least three bytes there.
        /// Likewise getAnyStatus must return at least 2 or 4 bytes for the counters above.
        /// </summary>
        public virtual byte[] ReadCommand(string cmd)
        {
            return null;
        }

        public virtual byte getSigChange()
        {
            return 0;
        }

        /// <summary>
        /// Read commands have the form "&lt;byte count in hex&gt;,&lt;register&gt;". Bare codes are
        /// sent as plain commands.
        /// </summary>
        protected string m_CMD_READ_PLAY_INFO = "06,5F01";
        /// <summary>
        /// Both status reads address register 5F00: STATUS0 asks for 6 bytes and STATUS1 for just
        /// 1.
        /// </summary>
        protected string m_CMD_READ_STATUS0 = "06,5F00";
        protected string m_CMD_READ_STATUS1 = "01,5F00";
        protected string m_CMD_READ_ID3_TITLE = "40,5F04";
        protected string m_CMD_READ_ID3_ARTIST = "40,5F05";
        protected string m_CMD_READ_ID3_ALBUM = "40,5F06";
        protected string m_CMD_READ_FILE_NAME = "40,5F07";
        protected string m_CMD_READ_FOLDER_NAME = "40,5F08";

        protected string m_CMD_EXEC_READ_ID3_TITLE = "5F04";
        protected string m_CMD_EXEC_READ_ID3_ARTIST = "5F05";
        protected string m_CMD_EXEC_READ_ID3_ALBUM = "5F06";
        protected string m_CMD_EXEC_READ_FILE_NAME = "5F07";
        protected string m_CMD_EXEC_READ_FOLDER_NAME = "5F08";

        protected string m_CMD_READ_ENCODE = "01,5E1C";
        protected string m_CMD_READ_PRECOM = "01,5E07";
        protected string m_CMD_BUFF_READ_NAME = "40,5E20";

        protected string m_CMD_SET_MEMOP = "5D00{0}";
        protected string m_CMD_EXEC_MEMOP = "5D01";
        protected string m_CMD_BUFF_READ_MEM = "04,5E7C";

        protected string m_CMD_PLAY = "5001";
        protected string m_CMD_PAUSE = "5002";
        protected string m_CMD_STOP = "5003";

        /// <summary>
        /// The second byte matches the field name: FF 01, FB 02, folder plus 03, folder minus 04,
        /// 10 plus 05 and 10 minus 06. The third byte picks the mode: 01 for the _PLAY strings and
        /// 00 otherwise, while the FFP and FBP start and stop strings below use 02 and 03.
        /// </summary>
        protected string m_CMD_FF_PLAY = "55010100";
        protected string m_CMD_FF = "55010000";
        protected string m_CMD_FB_PLAY = "55020100";
        protected string m_CMD_FB = "55020000";
        protected string m_CMD_FOLDER_PLUS_PLAY = "55030100";
        protected string m_CMD_FOLDER_PLUS = "55030000";
        protected string m_CMD_FOLDER_MINUS_PLAY = "55040100";
        protected string m_CMD_FOLDER_MINUS = "55040000";
        protected string m_CMD_10_PLUS_PLAY = "55050100";
        protected string m_CMD_10_PLUS = "55050000";
        protected string m_CMD_10_MINUS_PLAY = "55060100";
        protected string m_CMD_10_MINUS = "55060000";


        protected string m_CMD_SEL_ID3_ON = "5601";
        protected string m_CMD_SEL_ID3_OFF = "5600";
        protected string m_CMD_REPEAT = "5006";
        protected string m_CMD_RANDOM = "5007";
        protected string m_CMD_CHNG_DEV = "5008";
        /// <summary>
        /// {0} takes a two-digit hex byte.
        /// </summary>
        protected string m_CMD_REPRAND = "54{0}";
        protected string m_CMD_SET_VOL = "53{0}";
        protected string m_CMD_SET_RPM = "5B00{0}{1}{2}{3}";
        protected string m_CMD_SET_RPM_ATTENUATE = "5B01{0}00";
        /// <summary>
        /// Each boosted preset is its plain code plus 8: POPS 5201 becomes 5209 and RnB 5205
        /// becomes 520D, while OFF 5200 plus 8 is BASS_BOOST_1 5208. No field holds 5206 or 520E.
        /// </summary>
        protected string m_CMD_EQ_OFF = "5200";
        protected string m_CMD_EQ_POPS = "5201";
        protected string m_CMD_EQ_JAZZ = "5202";
        protected string m_CMD_EQ_ROCK = "5203";
        protected string m_CMD_EQ_CLASSIC = "5204";
        protected string m_CMD_EQ_RnB = "5205";
        protected string m_CMD_EQ_BOOST_OFF = "5207";
        protected string m_CMD_EQ_BASS_BOOST_1 = "5208";
        protected string m_CMD_EQ_POPS_BOOST = "5209";
        protected string m_CMD_EQ_JAZZ_BOOST = "520A";
        protected string m_CMD_EQ_ROCK_BOOST = "520B";
        protected string m_CMD_EQ_CLASSIC_BOOST = "520C";
        protected string m_CMD_EQ_RnB_BOOST = "520D";
        protected string m_CMD_EQ_BASS_BOOST_2 = "520F";
        protected string m_CMD_SEL_TOC = "5701";
        protected string m_CMD_SET_DIRECT = "5900";
        protected string m_CMD_GET_DIRECT = "5009";
        protected string m_CMD_PLAY_DIRECT = "500D";
        protected string m_CMD_GET_ID3 = "500B";
        protected string m_CMD_READ_REST_NUM = "04,5F0B";
        /// <summary>
        /// 4C hex asks for 76 bytes per folder or file record; the cluster read takes 4.
        /// </summary>
        protected string m_CMD_READ_FOLDER_INFO = "4C,5F0D";
        protected string m_CMD_READ_FILE_INFO = "4C,5F0E";
        protected string m_CMD_READ_CLUST = "04,5F0F";
        protected string m_CMD_EXEC_READ_CLUST = "5F0F";

        protected string m_CMD_FFP_START = "55010200";
        protected string m_CMD_FFP_STOP = "55010300";
        protected string m_CMD_FBP_START = "55020200";
        protected string m_CMD_FBP_STOP = "55020300";

        /// <summary>
        /// 2A hex is 42, the same byte count the seven write parts that follow carry.
        /// </summary>
        protected string m_CMD_READ_RESUME_INFO = "2A,5F09";
        /// <summary>
        /// Each part carries 6 bytes of resume data as 12 hex characters. Seven parts make up the
        /// 42 bytes.
        /// </summary>
        protected string m_CMD_SET_RESUME_INFO_1 = "5141{0}";
        protected string m_CMD_SET_RESUME_INFO_2 = "5142{0}";
        protected string m_CMD_SET_RESUME_INFO_3 = "5143{0}";
        protected string m_CMD_SET_RESUME_INFO_4 = "5144{0}";
        protected string m_CMD_SET_RESUME_INFO_5 = "5145{0}";
        protected string m_CMD_SET_RESUME_INFO_6 = "5146{0}";
        protected string m_CMD_SET_RESUME_INFO_7 = "5147{0}";
        /// <summary>
        /// 5148 continues the 5141 to 5147 numbering of the resume parts and carries no data.
        /// </summary>
        protected string m_CMD_PLAY_RESUME = "5148";

        /// <summary>
        /// Asks for a single byte; JigExample prints element 0 of the result as two hex digits.
        /// </summary>
        protected string m_CMD_READ_VERSION = "01,5F10";
    }
}
