using System;
using System.Diagnostics;
using System.Linq;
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
}
