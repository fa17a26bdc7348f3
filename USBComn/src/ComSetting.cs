/*
 * Holds a serial port name, baud rate and file name as strings, starting from fixed defaults, and
 * stores them in a text file as three lines in that order. Load reads the lines back in the same
 * order, so Save and Load must keep that order. isValid checks the values, including that the baud
 * rate parses as an integer, which SerialCommunication also needs.
 */
using System;
using System.IO;

namespace USBComn
{
    public class ComSetting
    {
        public ComSetting()
        {
            Initialize();
        }

        public string port;
        public string baudrate;
        public string filename;

        public bool Save(string file)
        {

            FileStream stream = File.Open(file, FileMode.Create);

            if (stream == null)
            {
                return false;
            }

            StreamWriter sw = new StreamWriter(stream);

            sw.WriteLine(port);
            sw.WriteLine(baudrate);
            sw.WriteLine(filename);
            sw.Close();

            return true;
        }

        /// <summary>
        /// Returns false only when the file is missing. A file with fewer than three lines leaves
        /// the missing fields null, because ReadLine returns null at end of file.
        /// </summary>
        public bool Load(string file)
        {
            FileStream stream = null;

            try
            {
                stream = File.Open(file, FileMode.Open);
            }
            catch (System.IO.FileNotFoundException)
            {
                // Does not exist config file
                return false;
            }

            if (stream == null)
            {
                return false;
            }

            StreamReader sr = new StreamReader(stream);

            port = sr.ReadLine();
            baudrate = sr.ReadLine();
            filename = sr.ReadLine();
            sr.Close();

            return true;
        }

        public void Initialize()
        {
            port = "COM4";
            baudrate = "57600";
            filename = "";
        }

        public bool isValid()
        {
            if (port == null)
            {
                return false;
            }

            try
            {
                // int.Parse throws for null or non-numeric text, and the catch turns that into
                // false.
                int rate = int.Parse(baudrate);
            }
            catch (Exception) 
            {
                return false;
            }

            if (filename == null)
            {
                return false;
            }

            return true;
        }
    }
}
