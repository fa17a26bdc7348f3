/*
 * Appends timestamped text lines to one log file per day in LogDir, named from the current date,
 * with every write serialized on a shared lock object. Each entry opens the file, writes one line
 * and closes it again.
 */
using System;
using System.IO;
using System.Threading;

namespace USBComn
{
    public static class Log
    {
        public static void Write(string text)
        {
            WriteImpl(text);
        }

        private static void WriteImpl(string text)
        {
            string filePath;
            lock (lockObject)
            {
                filePath = Path.Combine(LogDir, DateTime.Now.ToString("yyyyMMdd") + ".log");
                StreamWriter writer = null;
                // If opening the file throws an IOException, the message is dropped and nothing
                // reaches the caller.
                try
                {
                    // FileShare.ReadWrite is allow other process writing while this process opening for write.
                    writer = new StreamWriter(new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                }
                catch (IOException)
                {
                }
                catch(Exception e)
                {
                    throw e;
                }
                if (writer != null)
                {
                    writer.WriteLine(DateTime.Now.ToString() + "(" + Thread.CurrentThread.ManagedThreadId + "): " + text);
                    writer.Close();
                }
            }
        }

        public static void ExceptionWrite(Exception e)
        {
            if (e != null)
            {
                // The two lines take the lock separately, so another thread's entry can fall
                // between them.
                WriteImpl("[Exception]:" + e.ToString());
                WriteImpl("           :" + e.StackTrace);
            }
        }

        public static object lockObject = new object();
        public static string LogDir = "";
    }
}
