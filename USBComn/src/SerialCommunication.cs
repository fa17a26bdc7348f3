/*
 * Talks to a jig over a serial port with a line-based text protocol. Each command is written as
 * one line, and its reply is the group of lines up to a "CMD OK." or "ERR:" line. fakeReadLine
 * collects such a reply into a comma-joined string, and parseStatus turns that string into bytes
 * read as hex. Most reads turn polling off first and back on afterward, and the reply to every
 * command is consumed, so the next read starts at a fresh reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace USBComn
{
    public class SerialCommunication : OdenCommunicationBase
    {
        private SerialPort m_port;

        public SerialCommunication(ComSetting s)
            : base()
        {
            m_port = new SerialPort();

            setSetting(s);

            if (m_port.IsOpen)
	        {
                m_port.Close();
            }

            // int.Parse throws when the baud rate is not a whole number, so this constructor fails
            // on any ComSetting that isValid rejects for its baud rate.
            m_port.BaudRate = int.Parse(s.baudrate);
            m_port.PortName = s.port;
        }

        public void setSetting(ComSetting s)
        {
            m_port.PortName = s.port;
            m_port.BaudRate = int.Parse(s.baudrate);

            m_port.NewLine = "\n";
            // A jig that does not answer ends a read with TimeoutException, which fakeReadLine
            // turns into an empty reply.
            m_port.ReadTimeout = 1000;
        }

        public override void open()
        {
            m_port.Open();

            // The port must be open before any command is sent; the reply to "COM" is read and
            // dropped.
            m_port.WriteLine(m_CMD_COM_ON);
            fakeReadLine();
        }
        public void open(ComSetting s)
        {
            setSetting(s);
            open();
        }

        public override void close()
        {
            if (m_port.IsOpen)
            {
                m_port.Close();
            }
        }

        private const string m_CMD_COM_ON = "COM";
        private const string m_CMD_POLLING_ON = "PON";
        private const string m_CMD_POLLING_OFF = "POFF";
        private const string m_CMD_RESP_OK = "CMD OK.";

        public void setPolling(bool sw)
        {
            if (sw)
            {
                m_port.WriteLine(m_CMD_POLLING_ON);
            }
            else
            {
                m_port.WriteLine(m_CMD_POLLING_OFF);
            }

            // Consumes the reply to the switch so that it is not taken as the reply to the next
            // command.
            fakeReadLine();
        }

        public override byte[] getStatus()
        {
            setPolling(false);
            m_port.WriteLine("SERR" + m_CMD_READ_STATUS0);
            string status = fakeReadLine();
            setPolling(true);

            return parseStatus(status);
        }

        public override byte getStatus1()
        {
            setPolling(false);
            m_port.WriteLine("SERR" + m_CMD_READ_STATUS1);
            string status = fakeReadLine();
            setPolling(true);

            // An empty reply makes parseStatus throw, because splitting an empty string yields one
            // empty field that isn't hex, so b[0] is reached only when there is at least one byte.
            byte[] b = parseStatus(status);

            return b[0];
        }

        public override byte[] getPlayInfo()
        {
            setPolling(false);
            m_port.WriteLine("SERR" + m_CMD_READ_STATUS1);  // dummy
            string status = fakeReadLine();
            m_port.WriteLine("SERR" + m_CMD_READ_PLAY_INFO);
            status = fakeReadLine();
            setPolling(true);

            return parseStatus(status);
        }

        public override byte getEncode()
        {
            setPolling(false);
            m_port.WriteLine("SERR" + m_CMD_READ_ENCODE);
            string status = fakeReadLine();
            setPolling(true);

            byte[] b = parseStatus(status);

            return b[0];
        }

        public override byte getPrecom()
        {
            setPolling(false);
            m_port.WriteLine("SERR" + m_CMD_READ_PRECOM);
            string status = fakeReadLine();
            setPolling(true);

            byte[] b = parseStatus(status);

            return b[0];
        }

        public override void SendCommand(string cmd)
        {
            // Does nothing when the port is closed; the reply is read only to clear it.
            if (m_port.IsOpen)
            {
                m_port.WriteLine("SER" + cmd);
                fakeReadLine();     // dummy
            }
        }

        public override byte[] ReadCommand(string cmd)
        {
            int rc = 0;
            string status = "";

            // Sends the read up to three times while the reply is empty, which is what
            // fakeReadLine returns on a timeout. Example: two timeouts followed by the reply
            // "03,10" give {0x03, 0x10}, while three timeouts pass "" to parseStatus, which
            // throws. Polling is not touched here.
            for ( ; status == "" && rc < 0x3; rc++)
            {
                m_port.WriteLine("SERR" + cmd);
                status = fakeReadLine();
            }

            return parseStatus(status);
        }

        public override byte[] getAnyStatus(int offset, int getBytes)
        {
            // Example: getBytes 4 and offset 16 give "04,5E10", which is sent as "SERR04,5E10";
            // each value becomes at least two uppercase hex digits.
            string cmd = string.Format("{0},5E{1}", getBytes.ToString("X2"), offset.ToString("X2"));

            return ReadCommand(cmd);
        }

        protected override byte[] ReadName(string cmd)
        {
            setPolling(false);

            byte[] ret;

            // Repeats the name request while the precompile flag reports 1, which may mean the
            // fetch has not finished. The flag is read here directly, because getPrecom would turn
            // polling back on inside the loop.
            do
            {
                SendCommand(cmd);
                Thread.Sleep(100);
                ret = ReadCommand(m_CMD_BUFF_READ_NAME);
            } while (ReadCommand(m_CMD_READ_PRECOM)[0] == 1);

            setPolling(true);

            return ret;
        }

        public override byte[] getResumeInfo()
        {
            setPolling(false);
            byte[] ret = ReadCommand(m_CMD_READ_RESUME_INFO);
            setPolling(true);

            return ret;
        }

        public override void setResumeInfo(byte[] dat)
        {
            // Sends dat as seven 6-byte slices at offsets 0, 6, …, 36, so 42 bytes in all, one
            // command per slice. Polling is switched directly rather than through setPolling.
            m_port.WriteLine(m_CMD_POLLING_OFF);
            fakeReadLine();
            m_port.WriteLine(string.Format(m_CMD_SET_RESUME_INFO_1, getHex(dat, 0, 6)));
            fakeReadLine();
            m_port.WriteLine(string.Format(m_CMD_SET_RESUME_INFO_2, getHex(dat, 6, 6)));
            fakeReadLine();
            m_port.WriteLine(string.Format(m_CMD_SET_RESUME_INFO_3, getHex(dat, 12, 6)));
            fakeReadLine();
            m_port.WriteLine(string.Format(m_CMD_SET_RESUME_INFO_4, getHex(dat, 18, 6)));
            fakeReadLine();
            m_port.WriteLine(string.Format(m_CMD_SET_RESUME_INFO_5, getHex(dat, 24, 6)));
            fakeReadLine();
            m_port.WriteLine(string.Format(m_CMD_SET_RESUME_INFO_6, getHex(dat, 30, 6)));
            fakeReadLine();
            m_port.WriteLine(string.Format(m_CMD_SET_RESUME_INFO_7, getHex(dat, 36, 6)));
            fakeReadLine();
            m_port.WriteLine(m_CMD_POLLING_ON);
            fakeReadLine();
        }

        private byte[] parseStatus(string status)
        {
            // Example: "01,2a\r" becomes {0x01, 0x2A}. Any field that isn't a one-byte hex number,
            // including an empty one, throws an exception carrying the whole text.
            status = status.Replace("\r", "");
            string[] bs = status.Split(',');

            if (bs.Length < 1)
            {
                throw new Exception("Empty string");
            }

            if (bs[bs.Length - 1] == "NG")
            {
                // Jig isn't responsed to command sent
                throw new Exception("Jig Busy");
            }

            byte[] ret = new byte[bs.Length];

            try
            {
                for (int i = 0; i < bs.Length; i++)
                {
                    ret[i] = byte.Parse(bs[i], NumberStyles.AllowHexSpecifier);
                }
            }
            catch (Exception)
            {
                throw new Exception("Non Hex Chars:" + status);
            }

            return ret;
        }

        private string fakeReadLine()
        {
            // Reads lines until "CMD OK." or a line longer than four characters that starts with
            // "ERR:", drops that last line and joins the rest with commas. Example: "01", "2A",
            // "CMD OK." give "01,2A". A timeout returns "" and discards any lines already read,
            // and a line that is just "ERR:" does not end the reply.
            List<string> l = new List<string>();

            string s;

            do
            {
                try
                {
                    s = m_port.ReadLine().Replace("\r", "");
                }
                catch (TimeoutException)
                {
                    // readline timeout
                    return "";
                }

                l.Add(s);

            } while (s != m_CMD_RESP_OK && (s.Length <= 4 || !(s.Substring(0,4) == "ERR:")));
            
            l.RemoveAt(l.Count - 1);

            return string.Join(",", l.ToArray());
        }

        private string readLine(SerialPort port)
        {
            // Builds a line byte by byte up to a line feed, which is left out; a carriage return
            // before the line feed stays in the text.
            string str = "";

            while (true)
            {
                int c = port.ReadByte();

                if (c == 0x0a)
	            {
                    return str;
                }

                str += Encoding.ASCII.GetString(new byte[] { (byte)c });
            }
        }
    }
}
