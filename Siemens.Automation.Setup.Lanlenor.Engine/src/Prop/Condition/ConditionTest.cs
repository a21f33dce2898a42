/*
 * Runs a fixed self-check of the condition language. It seeds the global property list with sample
 * values, evaluates a series of conditions through ConditionEvaluator, and counts each case whose
 * outcome differs from the expected true, false or parse error. Error cases may also require a
 * specific zero-based character position in the ParsingException; any expected position below -1,
 * such as the default -200, turns that check off. The OS-version cases depend on the running
 * machine and execute only when its major Windows version is 5 or 6.
 */
using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{   
    public class ConditionTest
    {        
        private static int countTests;
        private static int countFailed;

        /// <summary>
        /// Error stands for a ParsingException thrown while tokenizing, parsing or calculating, not
        /// for a false result.
        /// </summary>
        public enum TestResult
        {
            True,
            False,
            Error
        };

        /// <summary>
        /// The new Property is not stored; the cases below depend on its constructor making the
        /// name resolvable through mgr.
        /// </summary>
        private static void CreateProperty(string name, string value, PropertyList mgr)
        {
            Property prop = new Property(name, value, mgr);
        }

        public static void Test()
        {
            // Both counters are reset so each run counts only its own cases.
            countFailed = 0;
            countTests = 0;

            PropertyList mgr = GlobalProperties.GetInstance();
            CreateProperty("QUOTES", "'", mgr);
            CreateProperty("PATCH", "C:\\patch.msp", mgr);
            CreateProperty("SERVERNAME", "mm", mgr);
            CreateProperty("VerSimple2", "2", mgr);
            CreateProperty("VerComplex10", "01.00.00.00_10.00.00.01", mgr);
            CreateProperty("VerComplex11", "01.00.00.00_11.00.00.01", mgr);
            CreateProperty("VerComplex21", "2.1", mgr);
            // RAM is set to the text 1550, which the ordering cases further down compare against
            // quoted and unquoted numbers.
            mgr.SetPropertyValue("RAM", "1550");

            // Sample Tests
            ExecuteTest("", mgr, TestResult.True);
            // The fourth argument makes the case also require the exception's Position to equal
            // it; 0 is the first character.
            ExecuteTest("werwe", mgr, TestResult.Error, 0);
            ExecuteTest("werLI)(/)(/we", mgr, TestResult.Error, 0);
            ExecuteTest("And Not", mgr, TestResult.Error, 0);
            ExecuteTest("And Not (", mgr, TestResult.Error, 0);
            // Expects position -1 for input that ends right after an operator.
            ExecuteTest("'34' And Not", mgr, TestResult.Error, -1);
            // '34' is non-empty and so true, and Not '35' is false, so And gives false while the
            // Or on the next line gives true.
            ExecuteTest("'34' And Not '35'", mgr, TestResult.False);
            ExecuteTest("'34' Or Not '35'", mgr, TestResult.True);
            ExecuteTest(@"[ProgramFilesFolder]", mgr, TestResult.True);
            ExecuteTest(@"[ProgramFiles]", mgr, TestResult.True);
            ExecuteTest(@"[PROGRAMFILESFOLDER]", mgr, TestResult.True);
            // NOT applies to the whole comparison, because the parser attaches NOT to a complete
            // Term; the expected true needs the comparison itself to be false.
            ExecuteTest(@"NOT [SERVERNAME]><[QUOTES]", mgr, TestResult.True);
            // A property whose value is non-empty counts as true, so NOT of it is false.
            ExecuteTest(@"[PATCH]", mgr, TestResult.True);
            ExecuteTest(@"NOT [PATCH]", mgr, TestResult.False);

            // Strings
            ExecuteTest("[PATCH]><'msp'", mgr, TestResult.True);
            // Without ~ the match is case-sensitive and MSP is absent; with ~ both sides are
            // lowercased first, so the next case matches.
            ExecuteTest("[PATCH]><'MSP'", mgr, TestResult.False);
            ExecuteTest("[PATCH]~><'MSP'", mgr, TestResult.True);

            // Numeric comparisons
            ExecuteTest("1>2'", mgr, TestResult.Error);
            ExecuteTest("1>2", mgr, TestResult.False);
            ExecuteTest("1<2", mgr, TestResult.True);
            ExecuteTest("1.1<2", mgr, TestResult.True);
            ExecuteTest("1.1 < 1.0.1", mgr, TestResult.False);
            // Ordinal order would put 1.0 before 1.0.0, yet these cases expect not-less and equal.
            // That result comes only from comparing both sides as versions.
            ExecuteTest("1.0<1.0.0", mgr, TestResult.False);
            ExecuteTest("1.0=1.0.0", mgr, TestResult.True);
            ExecuteTest("1.0<1.0.0 and 1 = 1", mgr, TestResult.False);
            ExecuteTest("1.0=1.0.0 and 1 = 1", mgr, TestResult.True);
            // After 1.0= the parser needs a single value but finds ( at index 4, because a
            // comparison cannot take a parenthesised operand.
            ExecuteTest("1.0=(1.0.0 and 1) = 1", mgr, TestResult.Error, 4);
            // 2 against 2.1 is compared as versions, so it is less.
            ExecuteTest("[VerSimple2]<[VerComplex21]", mgr, TestResult.True);
            ExecuteTest("[VerSimple2]>[VerComplex11]", mgr, TestResult.True);
            ExecuteTest("[VerSimple2]~<[VerComplex11]", mgr, TestResult.False);
            ExecuteTest("[VerSimple2]><'00'", mgr, TestResult.False); // Indeterminate

            // The expectations assume OS_VERSION_STRING starts with the major version number; on
            // any other major version these cases are skipped.
            if (System.Environment.OSVersion.Version.Major == 5)
            {
                ExecuteTest("[OS_VERSION_STRING]>5", mgr, TestResult.True);
                ExecuteTest("[OS_VERSION_STRING]>5 and [OS_VERSION_STRING]<6", mgr, TestResult.True);
                ExecuteTest("[OS_VERSION_STRING]>6", mgr, TestResult.False);
            }
            else if (System.Environment.OSVersion.Version.Major == 6)
            {
                ExecuteTest("[OS_VERSION_STRING]>5", mgr, TestResult.True);
                ExecuteTest("[OS_VERSION_STRING]>5 and [OS_VERSION_STRING]<6", mgr, TestResult.False);
                ExecuteTest("[OS_VERSION_STRING]>6", mgr, TestResult.True);
            }

            // Testing value nodes            
            ExecuteTest("[OS_VERSION_STRING]", mgr, TestResult.True);
            ExecuteTest("[OS_VERSION_STRING] and 1", mgr, TestResult.True);
            ExecuteTest("[OS_VERSION_STRING] and (1 or '')", mgr, TestResult.True);
            // '' is an empty string and therefore false, so the inner And and then the outer And
            // are false.
            ExecuteTest("[OS_VERSION_STRING] and (1 and '')", mgr, TestResult.False);
            ExecuteTest("[OS_VERSION_STRING] and (1 and '2')", mgr, TestResult.True);
            // An unset property resolves to nothing and counts as false, so And fails while the Or
            // below succeeds.
            ExecuteTest("[OS_VERSION_STRING] and [NonExistentProperty]", mgr, TestResult.False);
            ExecuteTest("[OS_VERSION_STRING] or [NonExistentProperty]", mgr, TestResult.True);

            // Contains/starts with/ends with matching
            ExecuteTest("[PATCH]>>'msp'", mgr, TestResult.True);
            ExecuteTest("[PATCH]>>'Msp'", mgr, TestResult.False);
            ExecuteTest("[PATCH]~>>'Msp'", mgr, TestResult.True);

            ExecuteTest("[PATCH]<<'C:'", mgr, TestResult.True);
            ExecuteTest("[PATCH]<<'c:'", mgr, TestResult.False);
            ExecuteTest("[PATCH]~<<'c:'", mgr, TestResult.True);
            ExecuteTest("[PATCH]~<<'ec:'", mgr, TestResult.False);

            // An empty prefix or suffix always matches under StartsWith and EndsWith.
            ExecuteTest("[PATCH]<<''", mgr, TestResult.True);
            ExecuteTest("[PATCH]>>''", mgr, TestResult.True);
            
            // Ordinal order compares code units: C (0x43) is above A (0x41) and below D, and every
            // lowercase letter sorts above every uppercase one, so >'a' is false.
            ExecuteTest("[PATCH]>'A'", mgr, TestResult.True);
            ExecuteTest("[PATCH]>'D'", mgr, TestResult.False);
            ExecuteTest("[PATCH]>'a'", mgr, TestResult.False);
            ExecuteTest("[PATCH]>'d'", mgr, TestResult.False);
            // With ~ the left side becomes c:\patch.msp, which sorts after a and before d.
            ExecuteTest("[PATCH]~>'a'", mgr, TestResult.True);
            ExecuteTest("[PATCH]~>'d'", mgr, TestResult.False);

            // In C# source the first pattern is one backslash and the second is two; the path
            // contains exactly one backslash.
            ExecuteTest("[PATCH]~><'\\'", mgr, TestResult.True);
            ExecuteTest("[PATCH]~><'\\\\'", mgr, TestResult.False);
            ExecuteTest(@"[PATCH]><':\'", mgr, TestResult.True);

            // The quotes are stripped before comparing, so '2' and 2 behave alike. Ordinal order
            // would make 1550 greater than 10000 ('5' above '0'), so the expected false there
            // depends on both sides being compared as versions.
            ExecuteTest("[RAM]>'2'", mgr, TestResult.True);
            ExecuteTest("[RAM]<'2'", mgr, TestResult.False);
            ExecuteTest("[RAM]>'10000'", mgr, TestResult.False);
            ExecuteTest("[RAM]>10000", mgr, TestResult.False);
            ExecuteTest("[RAM]>1500", mgr, TestResult.True);
            ExecuteTest("[RAM]<1600", mgr, TestResult.True);
            ExecuteTest("[RAM]>'1500'", mgr, TestResult.True);
            ExecuteTest("[RAM]<'1600'", mgr, TestResult.True);
            ExecuteTest("[RAM]<10", mgr, TestResult.False);

            // Versions
            ExecuteTest("[VerComplex10]~>[VerComplex11]", mgr, TestResult.False);
            // The two complex values differ, so = is false and <> is true.
            ExecuteTest("[VerComplex10]=[VerComplex11]", mgr, TestResult.False);
            ExecuteTest("[VerComplex10]<>[VerComplex11]", mgr, TestResult.True);
            ExecuteTest("[VerComplex10]>1", mgr, TestResult.True);
            ExecuteTest("[VerComplex10]<2", mgr, TestResult.True);

            // Logical operations
            ExecuteTest("NOT[VerComplex10]<2", mgr, TestResult.False);
            // The comparison parses completely, and the leftover NOT at index 17 is not end of
            // line, so DoParsing reports it there.
            ExecuteTest("[VerComplex10]<2 NOT", mgr, TestResult.Error, 17);
            ExecuteTest("[VerComplex10]<2 OR NOT", mgr, TestResult.Error, -1);
            // 'True' is just a non-empty string, so NOT 'True' is false. The next case's expected
            // true also relies on oR being read as OR.
            ExecuteTest("[VerComplex10]<2 AND NOT 'True'", mgr, TestResult.False);
            ExecuteTest("[VerComplex10]<2 oR NOT 'True'", mgr, TestResult.True);


            // Test case-insensitivity of parsed keywords
            ExecuteTest("'Mamma'>><<'mm'", mgr, TestResult.True);
        }


        /// <summary>
        /// Executes a test and compares the result to the expected result
        /// </summary>
        /// <param name="condition">Condition to invoke</param>
        /// <param name="propMgr">Property manager to use</param>
        /// <param name="expectedResult">Expected result</param>
        /// <returns>TRUE if expected result came as expected</returns>
        private static bool ExecuteTest(string condition, PropertyList propMgr, TestResult expectedResult)
        {
            // -200 is below -1, so the error position is never compared.
            return ExecuteTest(condition, propMgr, expectedResult, -200);
        }

        /// <summary>
        /// Executes a test and compares the result to the expected result
        /// Special version with error testing
        /// </summary>
        /// <param name="condition">Condition to invoke</param>
        /// <param name="propMgr">Property manager to use</param>
        /// <param name="expectedResult">Expected result</param>
        /// <param name="expectedErrorPosition">Expected position of the error</param>
        /// <returns>TRUE if expected result came as expected</returns>
        private static bool ExecuteTest(string condition, PropertyList propMgr, TestResult expectedResult, int expectedErrorPosition)
        {
            countTests++;
            // Stays Error only when Evaluate throws ParsingException; other exception types
            // propagate out of Test.
            TestResult result = TestResult.Error;
            // Remains -200 when no ParsingException occurs.
            int errorPosition = -200;
            bool bResult = false;
            try
            {
                if (ConditionEvaluator.Evaluate(condition, propMgr))
                {
                    result = TestResult.True;
                }
                else
                {
                    result = TestResult.False;
                }
            }
            catch (ParsingException ex)
            {
                errorPosition = ex.Position;
            }
            // Cases expecting True or False are judged on the result alone, and positions are
            // ignored.
            bResult = result == expectedResult;
            if (expectedResult == TestResult.Error)
            {
                if (expectedErrorPosition != errorPosition)
                {
                    // For an expected Error, a mismatched position fails the case only when the
                    // expected position is -1 or higher. Expected 4 with actual 5 fails; expected
                    // -200 passes whatever the position.
                    if (expectedErrorPosition > -2)
                    {
                        bResult = false;
                    }
                }
            }

            if (!bResult) countFailed++;
            return bResult;
        }

    }
}
