using System;

namespace GalneVik
{
  /// <summary>
  /// Delete entry.
  /// </summary>
  public class DeleteEntry
  {
    #region Public Types

    /// <summary>
    /// Type of entry meaning file, directory.
    /// </summary>
    public enum EntryArt
    {
      /// <summary>
      /// File.
      /// </summary>
      File = 0,

      /// <summary>
      /// Directory - not forced - delete only when it's empty.
      /// </summary>
      DirectoryIfEmpty = 1,

      /// <summary>
      /// Directory - forced - delete all contents too.
      /// </summary>
      DirectoryForced = 2
    }

    #endregion Public Types

    #region Private Members

    /// <summary>
    /// An entry pairs a path, possibly relative, with how it is deleted. File comes from "f=",
    /// DirectoryIfEmpty from "d=", DirectoryForced from "df=".
    /// </summary>
    private string m_Path;
    private EntryArt m_Art;

    #endregion Private Members

    #region Public Methods

    /// <summary>
    /// Returns a string representation of the object.
    /// </summary>
    public override string ToString()
    {
      // This gives text like DirectoryForced: 'somedir', which is used in the error log line.
      return string.Format("{0}: '{1}'", m_Art, m_Path);
    }

    #endregion Public Methods

    #region Construction

    /// <summary>
    /// Initializes a new instance of the DeleteEntry class.
    /// </summary>
    /// <param name="art">Type of entry.</param>
    /// <param name="path">Path to file or directory.</param>
    public DeleteEntry(EntryArt art, string path)
    {
      m_Art = art;
      m_Path = path;
    }

    #endregion Construction

    #region Properties

    /// <summary>
    /// Path.
    /// </summary>
    public string Path
    {
      get { return m_Path; }
    }

    /// <summary>
    /// Art.
    /// </summary>
    public EntryArt Art
    {
      get { return m_Art; }
    }

    #endregion Properties
  }
}
