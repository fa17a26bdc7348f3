using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BELRETO;
using CustomControls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELRETO.Tests
{
    /// <summary>
    /// Runs the program's Form1 on a UI thread of its own, in the folder the build copied the
    /// settings, theme and art to, against the device stand-in (libkernel32.so on
    /// LD_LIBRARY_PATH) with a trace file of its own.
    /// </summary>
    internal sealed class FormSession : IDisposable
    {
        public readonly string TracePath = Path.GetTempFileName();
        public volatile Form1 Form;
        private readonly Thread ui;
        private readonly ManualResetEvent shown = new ManualResetEvent(false);
        private readonly string mediaPath;
        private string failure;

        /// <param name="media">lines of a media file of the stand-in's own, instead of its default media</param>
        /// <param name="mode3">a player whose memory reports MODE3</param>
        public FormSession(bool device = true, bool keepResume = false, string media = null, bool mode3 = false)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            if (!keepResume)
            {
                File.Delete("res.bin");
            }
            // Form1 keeps its "update in progress" flag in a static field; an update cut short when
            // an earlier window closed leaves it set, where a new process would start clear.
            typeof(Form1).GetField("updating", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Environment.SetEnvironmentVariable("BU94XX_TRACE", TracePath);
            Environment.SetEnvironmentVariable("BU94XX_NODEVICE", device ? null : "1");
            Environment.SetEnvironmentVariable("BU94XX_MODE3", mode3 ? "1" : null);
            if (media != null)
            {
                mediaPath = Path.GetTempFileName();
                File.WriteAllText(mediaPath, media);
            }
            Environment.SetEnvironmentVariable("BU94XX_MEDIA", mediaPath);
            ui = new Thread(() =>
            {
                try
                {
                    Form1 form = new Form1();
                    form.Shown += delegate { shown.Set(); };
                    Form = form;
                    Application.Run(form);
                }
                catch (Exception e)
                {
                    failure = e.ToString();
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (device)
            {
                WaitShown();
            }
        }

        public void WaitShown()
        {
            Assert.True(shown.WaitOne(30000), "the window did not open: " + failure);
        }

        public T UI<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void UI(Action a)
        {
            Form.Invoke(a);
        }

        public Control Find(string name)
        {
            return UI(() => Form.Controls.Find(name, true)[0]);
        }

        public string Text(string label)
        {
            return UI(() => ((ActiveLabel)Form.Controls.Find(label, true)[0]).Text);
        }

        public string Trace()
        {
            return File.ReadAllText(TracePath);
        }

        /// <summary>Waits until the stand-in has received the trace line, e.g. "CMD 5001".</summary>
        public void WaitTrace(string line)
        {
            WaitUntil(() => Trace().Contains(line + "\n"));
        }

        /// <summary>Raises a mouse event of the control as the left button would (OnMouseDown, ...).</summary>
        public void Mouse(string name, string ev, int x = 1, int y = 1)
        {
            Mouse(Find(name), ev, x, y);
        }

        public void Mouse(Control c, string ev, int x = 1, int y = 1)
        {
            UI(() => Raise(c, ev, x, y));
        }

        private static void Raise(Control c, string ev, int x, int y)
        {
            MethodInfo m = typeof(Control).GetMethod("On" + ev, BindingFlags.NonPublic | BindingFlags.Instance);
            m.Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>
        /// Presses and releases in one UI call, so no move of the display's real pointer reaches a
        /// control that captured the mouse on the press.
        /// </summary>
        public void Click(string name, int x = 1, int y = 1)
        {
            Control c = Find(name);
            UI(() => { Raise(c, "MouseDown", x, y); Raise(c, "MouseUp", x, y); });
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(50);
            }
        }

        /// <summary>Ends the program with its Exit button and waits for its UI thread.</summary>
        public bool Exit()
        {
            Mouse("btnExit", "MouseClick");
            return WaitEnd();
        }

        public bool WaitEnd()
        {
            return ui.Join(15000);
        }

        public void Dispose()
        {
            if (ui.IsAlive && Form != null && Form.IsHandleCreated)
            {
                try
                {
                    Exit();
                }
                catch (ObjectDisposedException)
                {
                }
            }
            ui.Join(15000);
            File.Delete(TracePath);
            // Tests that open the stand-in themselves get a plugged MODE2 player and no trace.
            Environment.SetEnvironmentVariable("BU94XX_TRACE", null);
            Environment.SetEnvironmentVariable("BU94XX_NODEVICE", null);
            Environment.SetEnvironmentVariable("BU94XX_MODE3", null);
            if (mediaPath != null)
            {
                Environment.SetEnvironmentVariable("BU94XX_MEDIA", null);
                File.Delete(mediaPath);
            }
        }
    }
}
