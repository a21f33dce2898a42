using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace GalneVik
{
  /// <summary>
  /// Class which cleans the file and directories and itself.
  /// </summary>
  public class CleanCleaner
  {
    private List<string> m_DeleteFiles = new List<string>();
    private List<string> m_DeleteDirectories = new List<string>();

    /// <summary>
    /// All files which should be deleted.
    /// </summary>
    public List<string> DeleteFiles
    {
      get { return m_DeleteFiles; }
    }

    /// <summary>
    /// All directories which should be deleted.
    /// </summary>
    public List<string> DeleteDirectories
    {
      get { return m_DeleteDirectories; }
    }

    /// <summary>
    /// Escapes a path for use inside a batch file line.
    /// </summary>
    private static string EscapeBatch(string path)
    {
      // Batch expands %NAME% even inside quotes, so each percent sign is doubled to stay literal;
      // null passes through unchanged.
      return path == null ? path : path.Replace("%", "%%");
    }

    /// <summary>
    /// Starts batch cleanup.
    /// </summary>
    public void StartCleanup()
    {
      // batch file name
      string batchFile = "LanlenorCleanUp.bat";

      // determine the current directory
      string fileName = Assembly.GetExecutingAssembly().Location;
      string directory = Path.GetDirectoryName(fileName);
      string thisFile = Path.GetFileName(fileName);

      // create the batch file name
      string batchFilePath = Path.Combine(Path.GetTempPath(), batchFile);

      // create the batch file
      using (StreamWriter wr = new StreamWriter(batchFilePath, false))
      {
        // This loop retries until the running executable can be deleted, because the file stays
        // locked until this process has exited. Only the bare file name is written, so it resolves
        // against the working directory set below.
        wr.WriteLine(":Repeat");
        wr.WriteLine(string.Format("del /F /Q \"{0}\"", EscapeBatch(thisFile)));
        wr.WriteLine(string.Format("if exist \"{0}\" goto Repeat", EscapeBatch(thisFile)));

        // delete all files
        foreach (string file in m_DeleteFiles)
        {
          // Relative entries are resolved now, against this process's current directory, not the
          // batch's working directory.
          string fullpath = Path.GetFullPath(file);
          wr.WriteLine(string.Format(@"del /F /Q ""{0}""", EscapeBatch(fullpath)));
        }

        // delete all directories
        foreach (string directoryPath in m_DeleteDirectories)
        {
          // Directories are removed after the files, and the batch deletes its own file last.
          string fullpath = Path.GetFullPath(directoryPath);
          wr.WriteLine(string.Format(@"rmdir /S /Q ""{0}""", EscapeBatch(fullpath)));
        }

        // finally - delete myself
        wr.WriteLine(string.Format(@"del /F /Q ""{0}""", EscapeBatch(batchFilePath)));
      }

      // start process
      ProcessStartInfo info = new ProcessStartInfo(batchFilePath);
      info.CreateNoWindow = true;
      info.WindowStyle = ProcessWindowStyle.Hidden;
      // This must be the executable's folder, or the bare file name in the first del line points
      // elsewhere.
      info.WorkingDirectory = directory;
      Process process = Process.Start(info);

      // let it run with lowest priority
      process.PriorityClass = ProcessPriorityClass.BelowNormal;
    }
  }
}
