using System;

namespace GalneVik
{
  class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main(string[] args)
    {
      Int32 pid = -1;
      string logDir = null;
      string lstFile = null;
      bool debug = false;

      // Arguments are taken as key/value pairs, so an unknown key also consumes the next argument.
      // A trailing key without a value is ignored.
      for (Int32 i = 0; i < args.Length; i += 2)
      {
        if (i + 1 >= args.Length)
          continue;

        string key = args[i];
        string value = args[i + 1];
        if (!string.IsNullOrEmpty(key))
        {
          if (!string.IsNullOrEmpty(value))
          {
            // One leading "=" is dropped, so "/pid" "=42" gives 42.
            if (value.StartsWith("=", StringComparison.OrdinalIgnoreCase))
            { 
              // ignore first char
              value = value.Substring(1);
            }
          }

          switch (key.ToUpperInvariant())
          {
            case "/PID":
              // A failed parse sets pid to 0, which Start rejects.
              Int32.TryParse(value, out pid);
              break;

            case "/LOGDIR":
              logDir = value;
              break;

            case "/LSTFILE":
              lstFile = value;
              break;

            case "/DEBUG":
              // Only an exact "1" turns debug logging on.
              debug = (value == "1");
              break;
          }
        }
      }

      Cleaner cl = new Cleaner(pid, lstFile, logDir, debug);
      System.Environment.ExitCode = cl.Start();
    }
  }
}
