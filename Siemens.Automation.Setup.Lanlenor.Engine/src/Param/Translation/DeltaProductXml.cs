/*
 * Moves project-wide localizable properties between a Product.xml dataset and per-language delta
 * files with the .ulf extension, which are in INI format. Export reads Product.xml into a
 * ProductDs and takes the PropertyResource rows that are language-neutral (LCID 0) or in the
 * reference language. It writes them into one INI section, in a file named after the source file
 * and the target LCID. Import reads the LCID back from the delta filename, checks it against the
 * known cultures, and merges that section's keys into a given ProductDs, adding a Language row and
 * updating ProductLanguages if needed. Both methods log through a MessageSender whose context is
 * set on entry and restored before the normal return.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Param.Translation
{
    /// <summary>
    /// Способность экспорта и импорта общепроектных локализуемых данных в Product.xml Delta файлы
    /// </summary>
    public class DeltaProductXml
    {
        /// <summary>
        /// {0} is the source filename with its "Product_" or "Product-" text removed and {1} is the
        /// target LCID, so "Product-Demo.xml" with target 1031 becomes "Product-Demo_1031.ulf".
        /// Import takes the text after the last underscore as the LCID, so names must keep the
        /// "_LCID" ending.
        /// </summary>
        public const string s_NameConvention_LCID = "Product-{0}_{1}.ulf";
        public const string s_NameConvention = "Product-{0}.ulf";
        /// <summary>
        /// Matches names built by s_NameConvention_LCID, such as "Product-Demo_1031.ulf".
        /// </summary>
        public const string s_SearchWildcard = "Product-*_*.ulf";

        /// <summary>
        /// Export and Import use only the first entry, as the single INI section that holds every
        /// exported property.
        /// </summary>
        public static readonly string[] s_TbRelatedSections = new string[] { "PropertyResource" };

        /// <summary>
        /// Генерирует файл Product.xml Delta с локализуемыми проперти проекта
        /// </summary>
        /// <param name="productXmlPath">Путь к оригинальному Product.xml</param>
        /// <param name="referenceLanguageId">Идентификатор языка из Product.xml, который будет являться источником контентa</param>
        /// <param name="outputDirectory">Директория для вывода файла</param>
        /// <param name="targetLanguageId">Идентификатор итогового языка</param>
        /// <param name="throwExceptionsAllowed">Разрешено ли выбрасывать исключения</param>
        /// <returns>Путь к созданному файлу Product.xml Delta</returns>
        public static String Export(string productXmlPath, int referenceLanguageId, String outputDirectory, int targetLanguageId, Boolean throwExceptionsAllowed)
        {
            // Stays null when an error is logged but not rethrown, so callers that pass
            // throwExceptionsAllowed as false must check for null.
            string result = null;
            MessageSender msgSdr = new MessageSender("DeltaProductXml");
            msgSdr.SetContext("Export()");
            msgSdr.RaiseLogMessage(LogMessageSeverity.Stamp, "START creating Product.xml Delta for the reference language "
                                    + referenceLanguageId + " and target language " + targetLanguageId);

            // Validation, read and write errors all end up in the catch below, where
            // throwExceptionsAllowed decides whether they propagate.
            try
            {
                #region Input parameters validation
                if (String.IsNullOrEmpty(productXmlPath))
                {
                    throw new ArgumentException("Product.xml path is not defined", "productXmlPath");
                }

                if (!File.Exists(productXmlPath))
                {
                    throw new FileNotFoundException("Product.xml not found: " + productXmlPath, productXmlPath);
                }

                if (String.IsNullOrEmpty(outputDirectory))
                {
                    throw new ArgumentException("Output directory is not defined", "outputDirectory");
                }

                // Zero is rejected as well as negatives, because LCID 0 marks the language-neutral
                // rows handled in the loop below.
                if (referenceLanguageId <= 0)
                {
                    throw new ArgumentException("Reference language ID is not valid", "referenceLanguageId");
                }

                if (targetLanguageId <= 0)
                {
                    throw new ArgumentException("Target language ID is not valid", "targetLanguageId");
                }
                #endregion

                msgSdr.RaiseLogMessage("Product.xml exists: " + productXmlPath + ". Starting to read...");
                ProductDs pds = new ProductDs();
                pds.ReadXml(productXmlPath);
                msgSdr.RaiseLogMessage("ProductDS initialized");

                #region DataRows check and open
                // The ProductCode row only acts as a guard that the dataset is a usable product
                // definition; its value is not used afterwards.
                ProductDs.PropertyRow pProdCode = pds.Property.FindByProperty(WellKnownProductProperty.ProductCode.FriendlyName);
                if (pProdCode != null)
                {
                    #region Create output folder if not exist
                    if (!Directory.Exists(outputDirectory))
                    {
                        msgSdr.RaiseLogMessage("Output directory doesn't exists. Creating... " + outputDirectory);
                        Directory.CreateDirectory(outputDirectory);
                    }
                    #endregion Create output folder if not exist

                    #region Write the INI file
                    IniFile outputIniFile = new IniFile();
                    String targetSection = s_TbRelatedSections[0];
                    // Tracks keys already written so the loop can tell a first write from an
                    // overwrite; keys are compared ignoring case, so "Title" and "TITLE" count as
                    // one property here.
                    Dictionary<String, String> writtenProperties = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);

                    // Rows in any language other than 0 or the reference language are skipped. A
                    // neutral row is written only if its key has not appeared yet, while a
                    // reference-language row always writes and replaces an earlier value. Example
                    // with reference 1033: rows (0, Name, A), (1033, Name, B), (0, Name, C)
                    // produce Name=B, because C is ignored as the key is already present.
                    foreach (ProductDs.PropertyResourceRow pr in pds.PropertyResource)
                    {
                        int propLcid = pr.LCID_;

                        if (propLcid == 0)
                        {
                            if (!writtenProperties.ContainsKey(pr.Property))
                            {
                                msgSdr.RaiseLogMessage(LogMessageSeverity.Debug, String.Format("Adding LCID=0 property {0}={1}", pr.Property, pr.Value));
                                outputIniFile.WriteValue(targetSection, pr.Property, pr.Value);
                                writtenProperties.Add(pr.Property, pr.Value);
                            }
                            else
                            {
                                msgSdr.RaiseLogMessage(LogMessageSeverity.Debug, String.Format("Ignoring LCID=0 property because already in the list {0}={1}", pr.Property, pr.Value));
                            }
                        }
                        else if (propLcid == referenceLanguageId)
                        {
                            if (!writtenProperties.ContainsKey(pr.Property))
                            {
                                msgSdr.RaiseLogMessage(LogMessageSeverity.Debug, String.Format("Adding property {0}={1}", pr.Property, pr.Value));
                                writtenProperties.Add(pr.Property, pr.Value);
                                outputIniFile.WriteValue(targetSection, pr.Property, pr.Value);
                            }
                            else
                            {
                                // Order independence: the reference-language text wins over a
                                // neutral value even when the neutral row came first.
                                msgSdr.RaiseLogMessage(LogMessageSeverity.Debug, String.Format("Overwriting property {0}={1}", pr.Property, pr.Value));
                                writtenProperties[pr.Property] = pr.Value;
                                outputIniFile.WriteValue(targetSection, pr.Property, pr.Value);
                            }
                        }
                    }

                    // Replace removes every occurrence, not just a leading prefix: "Product_Demo"
                    // gives "Demo", and a plain "Product" stays unchanged, which yields
                    // "Product-Product_1031.ulf".
                    String outputFilename = Path.GetFileNameWithoutExtension(productXmlPath);

                    //Exclude prefix "Product_" and "Product-"
                    outputFilename = outputFilename.Replace("Product_", "");
                    outputFilename = outputFilename.Replace("Product-", "");

                    // The content comes from the reference language; targetLanguageId appears only
                    // in the filename, which is where Import later reads the LCID from.
                    result = Path.Combine(outputDirectory, String.Format(s_NameConvention_LCID, outputFilename, targetLanguageId));

                    msgSdr.RaiseLogMessage("Output path: " + result);

                    // WriteFile reports failure through its return value, so it is turned into an
                    // exception here to reach the common error handling.
                    if (!outputIniFile.WriteFile(result))
                    {
                        result = null;
                        throw new DeltaFileException("Unknown error during writing INI-file");
                    }
                    #endregion Write the INI file
                }
                else
                {
                    throw new DeltaFileException("Mandatory property ProductCode is not present in Product.xml");
                }
                #endregion DataRows check and open
            }
            catch (Exception ex)
            {
                // The error is always logged. When rethrown, the method leaves before the END log
                // line; otherwise execution continues there and returns the null result.
                msgSdr.RaiseLogMessage(LogMessageSeverity.Error, ex);
                if (throwExceptionsAllowed)
                {
                    throw;
                }
            }

            msgSdr.RaiseLogMessage(LogMessageSeverity.Information, "END creating Product.xml Delta");
            msgSdr.RestoreContext();
            return result;
        }


        /// <summary>
        /// Импортирует данные из файла Product.xml Delta в указанный DataSet
        /// </summary>
        /// <param name="mainProductDs">Основной продуктовый DataSet, в который добавятся данные из Delta</param>
        /// <param name="deltaProductXmlPath">Путь к Delta-файлу</param>
        /// <returns>Был ли обработан Delta-файл</returns>
        public static Boolean Import(string deltaProductXmlPath, ProductDs mainProductDs)
        {
            // Set to true once a valid-LCID file loads as INI, even if it lacks the
            // PropertyResource section and so nothing is merged.
            Boolean result = false;

            MessageSender msgSdr = new MessageSender("DeltaProductXml");
            msgSdr.SetContext("Import()");
            msgSdr.RaiseLogMessage(LogMessageSeverity.Stamp, "START reading in Product.xml Delta :" + deltaProductXmlPath);

            if (mainProductDs != null)
            {
                if (!String.IsNullOrEmpty(deltaProductXmlPath) && File.Exists(deltaProductXmlPath))
                {
                    String deltaFilename = Path.GetFileNameWithoutExtension(deltaProductXmlPath);
                    // For "Product-Demo_1031" the last underscore is at index 12, and the
                    // substring after it, "1031", is the LCID candidate.
                    int majorUnderscoreIndex = deltaFilename.LastIndexOf('_');

                    #region Filename has a valid format "...Product_LCID.ulf"
                    // Rejects a name that starts with the underscore (index 0) or ends with it,
                    // where no digits would follow; names without an underscore give -1 and fail
                    // too.
                    if (majorUnderscoreIndex > 0 && majorUnderscoreIndex < deltaFilename.Length - 1)
                    {
                        deltaFilename = deltaFilename.Substring(majorUnderscoreIndex + 1);

                        #region Filename has valid LCID
                        int lcid;
                        if (Int32.TryParse(deltaFilename, out lcid))
                        {
                            msgSdr.RaiseLogMessage(String.Format("Recognized LCID: {0}", lcid));

                            #region LCID can be instantiated as valid culture info
                            // The LCID is accepted only if a culture in this list has it, and that
                            // culture's names are used for a new Language row. 1034 is added to
                            // the candidates explicitly, so it passes this check even when the
                            // enumeration does not report it.
                            List<CultureInfo> allCultures = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes.AllCultures));
                            if (lcid == 1034) allCultures.Add(new CultureInfo(1034));
                            CultureInfo ci = null;
                            foreach (CultureInfo cInf in allCultures)
                            {
                                if (cInf.LCID == lcid)
                                {
                                    ci = cInf;
                                    break;
                                }
                            }
                            if (ci != null)
                            {
                                IniFile inif = new IniFile();

                                #region Reading the Delta-file as an INI file
                                // If the file cannot be loaded, result stays false and the dataset
                                // is left untouched.
                                if (inif.LoadFile(deltaProductXmlPath))
                                {
                                    String sctSource = s_TbRelatedSections[0];

                                    result = true;

                                    #region Section exists in the Delta-file

                                    if (inif.ContainsSection(sctSource))
                                    {
                                        // A Language row must exist before any resource rows are
                                        // added, because new PropertyResource rows link to it via
                                        // LanguageRow.
                                        ProductDs.LanguageRow mainLr = mainProductDs.Language.FindByLCID(lcid);
                                        if (mainLr == null)
                                        {
                                            //Create a new language
                                            mainLr = mainProductDs.Language.NewLanguageRow();
                                            mainLr.LCID = lcid;
                                            mainLr.NameEn = ci.EnglishName;
                                            mainLr.NameNative = ci.NativeName;
                                            mainProductDs.Language.AddLanguageRow(mainLr);

                                        }

                                        //Update list of languages
                                        ProductDs.PropertyRow prpLanguages = mainProductDs.Property.FindByProperty("ProductLanguages");
                                        // Requires a ProductLanguages property row in the dataset.
                                        // Contains is a plain substring test, so the LCID text
                                        // counts as present if it appears anywhere in the list;
                                        // for example, "31" is found in "1031".
                                        if (!prpLanguages.Value.Contains(deltaFilename))
                                        {
                                            if (!String.IsNullOrEmpty(prpLanguages.Value))
                                            {
                                                prpLanguages.Value = ";" + prpLanguages.Value;
                                            }
                                            // New LCIDs are prepended with a semicolon: "1033"
                                            // plus 1031 gives "1031;1033", and an empty value
                                            // becomes just "1031".
                                            prpLanguages.Value = deltaFilename + prpLanguages.Value;
                                        }

                                        IIniSection sctDelta = inif[sctSource];
                                        foreach (String deltaKey in sctDelta.Keys)
                                        {
                                            // Missing or empty values are skipped, so an
                                            // untranslated key never blanks an existing
                                            // translation in the dataset.
                                            String deltaValue = sctDelta.GetValue<String>(deltaKey, null);

                                            if (!String.IsNullOrEmpty(deltaValue))
                                            {
                                                // Rows are matched by language and key. An existing
                                                // row is overwritten, and a missing one is created
                                                // under mainLr and added to the table.
                                                ProductDs.PropertyResourceRow prrRow = mainProductDs.PropertyResource.FindByLCID_Property(lcid, deltaKey);
                                                if (prrRow == null)
                                                {
                                                    prrRow = mainProductDs.PropertyResource.NewPropertyResourceRow();
                                                    prrRow.Property = deltaKey;
                                                    prrRow.LanguageRow = mainLr;
                                                    prrRow.Value = deltaValue;

                                                    mainProductDs.PropertyResource.AddPropertyResourceRow(prrRow);
                                                }

                                                // Needed for rows that already existed; for a newly
                                                // added row it repeats the same value.
                                                prrRow.Value = deltaValue;
                                            }
                                        }

                                    }
                                    #endregion Section exists in the Delta-file
                                }
                                else
                                {
                                    msgSdr.RaiseLogMessage(LogMessageSeverity.Error, "ProductXmlDelta won't be imported because the file couldn't be read as an INI file");
                                }
                                #endregion Reading the Delta-file as an INI file
                            }
                            else
                            {
                                msgSdr.RaiseLogMessage(LogMessageSeverity.Error, "ProductXmlDelta won't be imported. Unknown language: " + lcid);
                            }
                            #endregion LCID can be instantiated as valid culture info
                        }
                        else
                        {
                            msgSdr.RaiseLogMessage(LogMessageSeverity.Error, "ProductXmlDelta won't be imported because the filename doesn't contain language ID.");
                        }
                        #endregion Filename has valid LCID
                    }
                    else
                    {
                        msgSdr.RaiseLogMessage(LogMessageSeverity.Error, "ProductXmlDelta won't be imported because the filename doesn't contain language ID.");
                    }
                    #endregion Filename has a valid format "...Product_LCID.ulf"
                }
                else
                {
                    msgSdr.RaiseLogMessage(LogMessageSeverity.Error, "ProductXmlDelta won't be imported because Delta file doesn't exist.");
                }
            }
            else
            {
                msgSdr.RaiseLogMessage(LogMessageSeverity.Error, "ProductXmlDelta won't be imported because Product-Dataset is NULL");
            }

            msgSdr.RaiseLogMessage(LogMessageSeverity.Information, "END reading in Product.xml Delta");
            msgSdr.RestoreContext();

            return result;
        }
    }
}
