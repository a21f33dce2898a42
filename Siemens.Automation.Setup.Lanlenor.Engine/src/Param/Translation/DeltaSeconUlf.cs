using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param.Translation
{
	/// <summary>
	/// Class to prepare the Secon.ulf defintion file
	/// </summary>
	public class DeltaSeconUlf
	{
		/// <summary>
		/// Name convention for localized SeCon.ulf files.
		/// </summary>
		public const string s_NameConvention_LCID = "SeCon_{0}.ulf";

		/// <summary>
		/// Name convention for default SeCon.ulf file.
		/// </summary>
		public const string s_NameConvention = "SeCon.ulf";

		/// <summary>
		/// Search wildcard for LCID depending Secon.ulf files.
		/// </summary>
		public const string s_SearchWildcard = "SeCon_*.ulf";

		/// <summary>
		/// Exports the SeCon.ulf definition as a delta file to the output directory.
		/// </summary>
		/// <param name="seconUlfPath">The complete path to the SeCon.ulf definition file.</param>
		/// <param name="referenceLanguageId">The reference language id is needed, to extract the right translations.</param>
		/// <param name="outputDirectory">The output directory.</param>
		/// <param name="targetLanguageId">The target language id.</param>
		/// <param name="throwExceptionsAllowed">Exceptions are only thrown, when set to true.</param>
		/// <returns>The path of the written delta file, or null on failure.</returns>
		public static string Export(string seconUlfPath, int referenceLanguageId, string outputDirectory, int targetLanguageId, bool throwExceptionsAllowed)
		{
			// Stays null unless the target culture is found and the file is written; every
			// exception resets it to null before it is returned.
			string delta = null;

			var msg = new MessageSender("DeltaSeconUlf");
			msg.SetContext("Export()");
			msg.RaiseLogMessage(LogMessageSeverity.Body, "START creating Secon.ULF Delta for the reference language " + referenceLanguageId + " and target language " + targetLanguageId);

			try
			{
				if (string.IsNullOrEmpty(seconUlfPath))
				{
					throw new ArgumentException("Secon.ulf path is empty", "seconUlfPath");
				}

				if (!File.Exists(seconUlfPath))
				{
					throw new FileNotFoundException("File not found: " + seconUlfPath, seconUlfPath);
				}

				if (string.IsNullOrEmpty(outputDirectory))
				{
					throw new ArgumentException("Output directory is not defined", "outputDirectory");
				}

				if (referenceLanguageId <= 0)
				{
					throw new ArgumentException("Reference language ID is not valid", "referenceLanguageId");
				}

				if (targetLanguageId <= 0)
				{
					throw new ArgumentException("Target language ID is not valid", "targetLanguageId");
				}

				// Determine exactly one CultureInfo for the specified language identifier.
				List<CultureInfo> cultures = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes.AllCultures));
				// LCID 1034 is added as its own CultureInfo so the search below finds it even when
				// the enumerated cultures hold none with that LCID.
				if (targetLanguageId == 1034) cultures.Add(new CultureInfo(1034));
				CultureInfo targetLanguage = null;
				// The first culture with a matching LCID wins; with no match the else branch below
				// throws as an invalid LCID.
				foreach (CultureInfo ci in cultures)
				{
					if (ci.LCID == targetLanguageId)
					{
						targetLanguage = ci;
						break;
					}
				}

				// Create the delta file.
				if (targetLanguage != null)
				{
					// Example: target 1031 writes "SeCon_1031.ulf" into the output directory.
					delta = Path.Combine(outputDirectory, string.Format(s_NameConvention_LCID, targetLanguageId));
					using (StreamReader reader = new StreamReader(seconUlfPath))
					{
						// Any existing delta file is overwritten, and the output is always UTF-16
						// whatever the source encoding.
						using (StreamWriter writer = new StreamWriter(delta, false, Encoding.Unicode))
						{
							while (!reader.EndOfStream)
							{
								string lineIn = reader.ReadLine();
								string lineOut = lineIn;
								// Prefixes are matched ignoring case and tried in this order, so a
								// line matches at most one branch.
								if (lineIn.StartsWith("LanguageID", StringComparison.OrdinalIgnoreCase))
								{
									lineOut = "LanguageID=" + targetLanguageId;
								}
								else if (lineIn.StartsWith("PrimLanguage", StringComparison.OrdinalIgnoreCase))
								{
									// PrimLanguage becomes the LCID of the target culture's
									// parent; for a neutral culture that parent is the invariant
									// culture.
									lineOut = "PrimLanguage=" + targetLanguage.Parent.LCID;
								}
								else if (lineIn.StartsWith("GroupLanguage", StringComparison.OrdinalIgnoreCase))
								{
									// Emptied rather than dropped, so an empty line is still
									// written and the output keeps the input's line count.
									lineOut = string.Empty;
								}
								else if (lineIn.StartsWith("HasPicture", StringComparison.OrdinalIgnoreCase))
								{
									lineOut = string.Empty;
								}
								else if (lineIn.StartsWith("SetupLanguageText", StringComparison.OrdinalIgnoreCase))
								{
									// Text after the last colon is replaced. Example:
									// "SetupLanguageText=x:Old" becomes "SetupLanguageText=x: &"
									// plus the parent culture's English name. With no colon, or
									// one only at index 0, the whole line is kept and the suffix
									// appended.
									int lastIndexOf = lineIn.LastIndexOf(':');
									if (lastIndexOf > 0)
									{
										lineIn = lineIn.Substring(0, lastIndexOf + 1);
									}
									lineOut = lineIn + " &" + targetLanguage.Parent.EnglishName;
								}
								writer.WriteLine(lineOut);
							}
						}
					}
				}
				else
				{
					throw new ArgumentException("Invalid LCID: " + targetLanguageId, "targetLanguageId");
				}
			}
			catch (Exception ex)
			{
				// Argument checks land here too: they are logged, and rethrown only when
				// throwExceptionsAllowed is true.
				delta = null;
				msg.RaiseLogMessage(LogMessageSeverity.Error, ex);

				if (throwExceptionsAllowed)
				{
					throw;
				}
			}

			// Reached only when nothing was rethrown.
			msg.RaiseLogMessage(LogMessageSeverity.Footer, "END creating Secon.ULF Delta");
			msg.RestoreContext();
			
			return delta;
		}
	}

	/// <summary>
	/// Exception is thrown whenever a delta file needs to be read or written and shows problems.
	/// </summary>
	public class DeltaFileException : ArgumentException
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">The error message.</param>
		public DeltaFileException(string message) : base(message) { }
	}
}
