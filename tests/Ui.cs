using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Videology;
using Xunit;

// The forms share one X display and message loop per thread: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the viewer as Main creates it: finds its controls by their designer names and pumps its
/// messages on the test's thread.
/// </summary>
static class Ui
{
    public static void Run(Action<WrapperTest> body)
    {
        WrapperTest form = new WrapperTest();
        try
        {
            form.Show();
            Pump(50);
            body(form);
        }
        finally
        {
            form.Close();
        }
    }

    public static T Find<T>(Control form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true)[0];
    }

    public static void Click(Control form, string name)
    {
        Find<Button>(form, name).PerformClick();
        Pump(20);
    }

    public static Camera Camera(WrapperTest form)
    {
        return (Camera)Field(form, "cw");
    }

    public static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    public static void Pump(int ms)
    {
        Stopwatch watch = Stopwatch.StartNew();
        do
        {
            Application.DoEvents();
            Thread.Sleep(5);
        } while (watch.ElapsedMilliseconds < ms);
    }

    public static bool PumpUntil(Func<bool> done, int ms)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < ms)
        {
            Pump(10);
        }
        return done();
    }

    /// <summary>
    /// Runs act while a timer reads and closes the message box that it shows.
    /// </summary>
    public static string MessageBoxText(Action act)
    {
        string text = null;
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms)
                {
                    if (box.GetType().Name == "MessageBoxForm")
                    {
                        text = (string)Field(box, "msgbox_text");
                        box.BeginInvoke(new Action(box.Close));
                    }
                }
            };
            timer.Start();
            act();
            Pump(50);
        }
        return text;
    }

    /// <summary>
    /// Posts a window message to the form's queue, as the camera driver does.
    /// </summary>
    public static void Post(Control target, int msg, int wParam)
    {
        Type msgType = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
        MethodInfo post = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage",
            BindingFlags.Static | BindingFlags.NonPublic, null,
            new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null);
        post.Invoke(null, new object[] { target.Handle, Enum.ToObject(msgType, msg), new IntPtr(wParam), IntPtr.Zero });
        Pump(50);
    }

    public static void Mouse(Control target, string what, int x, int y)
    {
        typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(target, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
    }

    public static string LogText()
    {
        using (StreamReader reader = new StreamReader(new FileStream("viewerlog.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            return reader.ReadToEnd();
        }
    }
}
