using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;


namespace GalneVik
{
  /// <summary>
  /// Reads a list file, waits for the given process to exit, deletes the listed entries and the
  /// list file, then starts a batch that removes this executable.
  /// </summary>
  public class Cleaner
  {
    private const Int32 MOVEFILE_COPY_ALLOWED = 0x00000002;
    private const Int32 MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004;
    private const Int32 MOVEFILE_REPLACE_EXISTING = 0x00000001;
    private const Int32 MOVEFILE_WRITE_THROUGH = 0x00000008;

    /// <summary>
    /// The ANSI entry point converts paths through the current code page.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "MoveFileExA", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi)]
    static extern bool MoveFileEx(
      string lpExistingFileName, string lpNewFileName, Int32 dwFlags);

    private Int32 m_Pid;
    private string m_LstFile;
    private string m_LogFile;
    private string m_DebugLog;
    private List<DeleteEntry> m_Entries = new List<DeleteEntry>();

    public Cleaner(Int32 pid, string lstFile, string logDir, bool debug)
    {
      m_Pid = pid;

      if (!string.IsNullOrEmpty(lstFile) && File.Exists(lstFile))
      {
        m_LstFile = lstFile;
      }

      if (!string.IsNullOrEmpty(logDir) && Directory.Exists(logDir))
      {
        m_LogFile = Path.Combine(logDir, "GalneVik.log");
      }

      if (debug)
      {
        m_DebugLog = Path.Combine(Path.GetTempPath(), "lanlenorDbg.log");
      }
    }

    /// <summary>
    /// Starts cleaner process.
    /// </summary>
    public Int32 Start()
    {
      // The constructor leaves the list file and log file null when the paths don't exist, so a
      // missing file is reported here as a missing argument.
      if (m_Pid <= 0 ||
          string.IsNullOrEmpty(m_LogFile) ||
          string.IsNullOrEmpty(m_LstFile))
      {
        Console.WriteLine("Not enough arguments. Expected /pid, /lstfile and /logdir arguments");
        return -1;
      }

      WriteLogLine(string.Empty);
      WriteLogLine("STARTING new cleanup...");
      WriteLogLine("PID - > " + m_Pid.ToString());
      WriteLogLine("List file - > " + m_LstFile);

      WriteLogLine("START Reading the list file...");
      using (StreamReader reader = new StreamReader(m_LstFile))
      {
        while (reader.Peek() >= 0)
        {
          string line = reader.ReadLine();
          if (!string.IsNullOrEmpty(line))
          {
            // Prefixes are matched case-insensitively, so "F=" or "DF=" work as well. "df=" never
            // matches "d=" because its second character differs.
            if (line.StartsWith(";", StringComparison.OrdinalIgnoreCase))
            {
              // it is a comment line - ignore that line!
            }
            else if (line.StartsWith("f=", StringComparison.OrdinalIgnoreCase))
            {
              // The rest of the line is taken verbatim, with no trimming. A bare "f=" is logged
              // and skipped.
              string fileName = line.Substring(2);
              WriteLogLine("File path found: " + fileName);
              if (!string.IsNullOrEmpty(fileName))
                m_Entries.Add(new DeleteEntry(DeleteEntry.EntryArt.File, fileName));
            }
            else if (line.StartsWith("d=", StringComparison.OrdinalIgnoreCase))
            {
              string dir = line.Substring(2);
              WriteLogLine("Directory path found: " + dir);
              if (!string.IsNullOrEmpty(dir))
                m_Entries.Add(new DeleteEntry(DeleteEntry.EntryArt.DirectoryIfEmpty, dir));
            }
            else if (line.StartsWith("df=", StringComparison.OrdinalIgnoreCase))
            {
              string dir = line.Substring(3);
              WriteLogLine("Forced directory path found: " + dir);
              if (!string.IsNullOrEmpty(dir))
                m_Entries.Add(new DeleteEntry(DeleteEntry.EntryArt.DirectoryForced, dir));
            }
            else
            {
              WriteLogLine("Not recognized line: " + line);
            }
          }
        }
      }
      WriteLogLine("END Reading the list file.");

      // This returns before waiting, so the target process may still be running.
      if (m_Entries.Count == 0)
      {
        WriteLogLine("NOTHING TO DELETE. I'm quit...");
        return 0;
      }

      Int32 retValue = 0;
      WriteLogLine("Start to wait for the end of process...");
      // wait for the defined process (defined by process ID) ends
      Process rProc = null;
      // This polls every 200 ms with no timeout. GetProcessById throws ArgumentException once the
      // id no longer names a running process.
      do
      {
        System.Threading.Thread.Sleep(200);
        try
        {
          rProc = Process.GetProcessById(m_Pid);
        }
        catch (ArgumentException )
        {
          rProc = null;
        }
      }
      while (rProc != null);

      // create the process mutex
      Mutex processMutex = new Mutex(true, "{3080D682-1A9B-43ad-863E-63975B54709F}");

      WriteLogLine("Process is no more present on the system.");
      WriteLogLine("START deleting entries...");

      // delete the files and directories
      foreach (DeleteEntry entry in m_Entries)
        SafeDeleteEntry(entry);

      // finally delete the list file - is no more needed!
      SafeDeleteEntry(new DeleteEntry(DeleteEntry.EntryArt.File, m_LstFile));
      WriteLogLine("END deleting entries.");

      // Then create a cleaning batch file in order
      // to delete myself
      WriteLogLine("Creating and starting cleaning BATCH file in order to delete myself...");
      // The list is empty, so the batch only deletes this executable and itself.
      CleanCleaner cleaner = new CleanCleaner();
      cleaner.StartCleanup();

      WriteLogLine("Quitting with return value: " + retValue.ToString());

      try
      {
        // release mutex
        processMutex.ReleaseMutex();
      }
      catch (Exception e)
      {
        WriteLogLine("Error while releasing mutex: " + e.ToString());
      }

      return retValue;
    }

    /// <summary>
    /// Safe deletes an entry from disk.
    /// </summary>
    /// <param name="e">Entry to delete</param>
    private void SafeDeleteEntry(DeleteEntry e)
    {
      try
      {
        if (e.Art == DeleteEntry.EntryArt.File)
        {
          if (File.Exists(e.Path))
          {
            // remove the attributes
            File.SetAttributes(e.Path, FileAttributes.Normal);

            File.Delete(e.Path);
            WriteLogLine("File deleted: " + e.Path);
          }
          else
          {
            WriteLogLine("File doesn't exist: " + e.Path);
          }
        }
        else
        {
          if (Directory.Exists(e.Path))
          {
            if (e.Art == DeleteEntry.EntryArt.DirectoryForced)
            {
              Directory.Delete(e.Path, true);
              WriteLogLine("Directory deleted: " + e.Path);
            }
            else
            {
              // Only direct children are counted; any file or subfolder keeps the directory.
              if (Directory.GetFiles(e.Path).Length > 0 ||
                  Directory.GetDirectories(e.Path).Length > 0)
              {
                WriteLogLine("Ignore not empty directory which is not forced: " + e.Path);
              }
              else
              {
                Directory.Delete(e.Path);
                WriteLogLine("Directory deleted: " + e.Path);
              }
            }
          }
          else
          {
            WriteLogLine("Directory doesn't exist: " + e.Path);
          }
        }
      }
      catch (Exception ex)
      {
        // A null target with delay-until-reboot asks Windows to delete the path at next restart.
        // The result isn't checked.
        MoveFileEx(e.Path, null, MOVEFILE_DELAY_UNTIL_REBOOT);
        WriteLogLine("Error deleting entry: " + e.ToString() +
                     "; Details: " + ex.Message);
      }
    }

    /// <summary>
    /// Writes a line into the logile.
    /// </summary>
    /// <param name="line">Line to write.</param>
    private void WriteLogLine(string line)
    {
      // Empty lines get no timestamp, so the blank line written at start separates runs.
      if (!string.IsNullOrEmpty(line))
      {
        line = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") +
               "   " + line;
      }

      string lastError = null;

      try
      {
        // write to log file
        using (StreamWriter wr = new StreamWriter(m_LogFile, true))
        {
          wr.WriteLine(line);
        }
      }
      catch (Exception e)
      {
        // A failure writing the main log is only reported in the debug log, and is lost when debug
        // is off.
        lastError = e.ToString();
      }

      if (!string.IsNullOrEmpty(m_DebugLog))
      {
        try
        {
          // write to debug log
          using (StreamWriter wr = new StreamWriter(m_DebugLog, true))
          {
            wr.WriteLine(line);

            if (!string.IsNullOrEmpty(lastError))
            {
              wr.WriteLine("ERROR: " + lastError);
            }
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex.ToString());
        }
      }
    }
  }
}
