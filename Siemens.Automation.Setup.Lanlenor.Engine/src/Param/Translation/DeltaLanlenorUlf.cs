namespace Siemens.Automation.Setup.Lanlenor.Engine.Param.Translation
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Siemens.Automation.Setup.Core;

    #endregion


    /// <summary>
    /// S7T translation deltas for LANLENOR2.ulf and LANLENOR2-XX.ulf
    /// </summary>
    public class DeltaLanlenorUlf
    {
        /// <summary>
        /// name convention LCID for LANLENOR2.ULF files
        /// </summary>
        public const string s_NameConvention_LCID = "LANLENOR2_{0}.ulf";
        
        /// <summary>
        /// name convention for LANLENOR2.ULF files
        /// </summary>
        public const string s_NameConvention = "LANLENOR2.ulf";

        /// <summary>
        /// search pattern for valid LANLENOR2.ULF delta files
        /// </summary>
        public const string s_SearchWildcard = "LANLENOR2_*.ulf";

        /// <summary>
        /// Exports the master LANLENOR2.ULF as a S7T translation delta retrograde file for merging back
        /// to the business domain after translation by a MCS partner
        /// </summary>
        /// <param name="lanlenorUlfPath">Path to the master LANLENOR2.ULF file</param>
        /// <param name="referenceLanguageId">The LCID of the master file</param>
        /// <param name="outputDirectory">The path where to export the delta file</param>
        /// <param name="targetLanguageId">The language to translate the delta file to</param>
        /// <param name="throwExceptionsAllowed">Toggle: true will throw unhandled exceptions, false will suppress</param>
        /// <returns>The path of the exported file on success, null otherwise</returns>
        public static string Export(string lanlenorUlfPath, int referenceLanguageId, string outputDirectory, int targetLanguageId, bool throwExceptionsAllowed)
        {
            // Stays null unless the target culture is resolved, and is reset to null on any caught
            // failure, so a null return means no delta was produced.
            string result = null;
            MessageSender msg = new MessageSender("DeltaLanlenorUlf");
            msg.SetContext("Export()");
            msg.RaiseLogMessage(LogMessageSeverity.INFORM, "START creating LANLENOR.ULF Delta for the reference language " + referenceLanguageId.ToString() + " and target language " + targetLanguageId.ToString());

            try
            {
                if (string.IsNullOrEmpty(lanlenorUlfPath))
                {
                    throw new ArgumentException("LANLENOR.ulf path is empty", "lanlenorUlfPath");
                }

                if (!File.Exists(lanlenorUlfPath))
                {
                    throw new FileNotFoundException("File not found: " + lanlenorUlfPath, lanlenorUlfPath);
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

                // The target LCID is resolved by scanning every culture, neutral ones included. An
                // LCID that matches none ends in the ArgumentException below.
                List<CultureInfo> allCulturesIncludingNeutral = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes.AllCultures));
                if (targetLanguageId == 1034) allCulturesIncludingNeutral.Add(new CultureInfo(1034)); // workaround to include the locale 1034 (Spanish, traditional sort), which is not enumerated with all cultures

                CultureInfo targetCultureInfo = null;

                foreach (CultureInfo ci in allCulturesIncludingNeutral)
                {
                    if (ci.LCID == targetLanguageId)
                    {
                        targetCultureInfo = ci;
                        break;
                    }
                }

                if (targetCultureInfo != null)
                {
                    // With targetLanguageId 1049 this gives LANLENOR2_1049.ulf in outputDirectory,
                    // which s_SearchWildcard matches.
                    result = Path.Combine(outputDirectory, string.Format(s_NameConvention_LCID, targetLanguageId));

                    // The source is read with the reader's default encoding, while the delta is
                    // always written as UTF-16 (Encoding.Unicode), overwriting any existing file.
                    using (StreamReader fsSource = new StreamReader(lanlenorUlfPath))
                    using (StreamWriter fsDestination = new StreamWriter(result, false, Encoding.Unicode))
                    {
                        while (!fsSource.EndOfStream)
                        {
                            string rawLine = fsSource.ReadLine();

                            // Prefix matches are case-insensitive and replace the whole line, so
                            // anything after the key in the source line is dropped.
                            if (rawLine.StartsWith("LanguageID", StringComparison.OrdinalIgnoreCase))
                            {
                                rawLine = "LanguageID=" + targetLanguageId;
                            }
                            else if (rawLine.StartsWith("PrimLanguage", StringComparison.OrdinalIgnoreCase))
                            {
                                // The primary language is the parent culture's LCID; for a neutral
                                // target culture the parent is the invariant culture.
                                rawLine = "PrimLanguage=" + targetCultureInfo.Parent.LCID;
                            }
                            else if (rawLine.StartsWith("GroupLanguage", StringComparison.OrdinalIgnoreCase))
                            {
                                // Dropped keys still produce an empty line, so the delta keeps the
                                // source's line count.
                                rawLine = string.Empty;
                            }
                            else if (rawLine.StartsWith("HasPicture", StringComparison.OrdinalIgnoreCase))
                            {
                                rawLine = string.Empty;
                            }
                            else if (rawLine.StartsWith("SetupLanguageText", StringComparison.OrdinalIgnoreCase))
                            {
                                // Keeps the text up to and including the last colon and appends "
                                // &" plus the parent culture's English name. If there is no colon
                                // after the first character, the whole line is kept and the name
                                // is appended to it.
                                int endIndex = rawLine.LastIndexOf(':');

                                if (endIndex > 0)
                                {
                                    rawLine = rawLine.Substring(0, endIndex + 1); // includ the colon
                                }

                                rawLine = rawLine + " " + "&" + targetCultureInfo.Parent.EnglishName;
                            }

                            fsDestination.WriteLine(rawLine);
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
                // Any file already created at the output path is left as written.
                result = null;
                msg.RaiseLogMessage(LogMessageSeverity.VERBOSE, ex);
                if (throwExceptionsAllowed)
                {
                    throw;
                }
            }

            msg.RaiseLogMessage(LogMessageSeverity.END, "END creating LANLENOR.ULF Delta");
            msg.RestoreContext();

            return result;
        }
    }
}
