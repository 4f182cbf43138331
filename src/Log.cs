using System;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// common logging function.  a log file called viewerlog.txt
/// is created that tracks console message dumps.
/// </summary>
public static class Log
{
    /// <summary>
    /// Null when the file could not be opened; every writer checks this so logging still reaches
    /// the console.
    /// </summary>
    private static StreamWriter log;

    // constructor for log object - static, conducted once, has no access modifier
    static Log()
    {
        try
        {
            // Relative path, so the file lands in the current working directory and is overwritten
            // on each run.
            log = new StreamWriter("viewerlog.txt");
            log.WriteLine("Norvivik viewer log begun {0}", DateTime.Now.ToString());
        }
        catch
        {
            MessageBox.Show("The log file is busy.  Is another instance hung?", "CsTest");
            log = null;
        }
    }

    public static void Info(string Format)
    {
        if (log != null)
        {
            log.Write(DateTime.Now.ToString("HH:mm:ss.f "));
            log.WriteLine(Format);
            // Flushed per line so the file holds everything written before a hang or crash.
            log.Flush();
        }
        Console.WriteLine(Format);
    }

    public static void Info(string Format,
                            params Object[] args)
    {
        if (log != null)
        {
            log.Write(DateTime.Now.ToString("HH:mm:ss.f "));
            log.WriteLine(Format, args);
            log.Flush();
        }
        Console.WriteLine(Format, args);
    }
}
