using System;
using USBComn;

namespace JigExample
{
    /// <summary>
    /// Drives the player through the serial test jig: loads the port settings (port, baud rate,
    /// file name, one per line) from the file named on the command line, prints the version and
    /// the status, sends play and prints the status again.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            ComSetting setting = new ComSetting();
            if (args.Length < 1 || !setting.Load(args[0]) || !setting.isValid())
            {
                Console.Error.WriteLine("usage: JigExample.exe <settings file: port, baud rate, file name>");
                return 1;
            }

            SerialCommunication jig = new SerialCommunication(setting);
            jig.open();
            Console.WriteLine("port    {0} at {1}", setting.port, setting.baudrate);
            Console.WriteLine("version {0:X2}", jig.getVersion()[0]);
            Console.WriteLine("status  {0}", BitConverter.ToString(jig.getStatus()));
            jig.cmdPlay();
            Console.WriteLine("play    {0}", BitConverter.ToString(jig.getStatus()));
            jig.close();
            return 0;
        }
    }
}
