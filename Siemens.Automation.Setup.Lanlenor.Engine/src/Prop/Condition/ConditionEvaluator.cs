/*
 * Evaluates a condition string against a property list. The text is tokenized once per distinct
 * condition and the token list is cached; it is then parsed into a fresh expression tree and
 * calculated on every call. GetSyntaxError runs the same tokenize and parse steps, skips the
 * cache, and turns a parse failure into its message.
 */
using System;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{    
   public class ConditionEvaluator{

       /// <summary>
       /// Dictionary does not support concurrent writers, so the cache lookup and insert run
       /// together under this lock. Parsing and calculation run outside it.
       /// </summary>
       private static object syncLock = new Object();

       /// <summary>
       /// Keyed by the exact condition text, so conditions that differ only in spacing or letter
       /// case are cached as separate entries.
       /// </summary>
       private static Dictionary<string, List<Token>> m_CacheTockens = new Dictionary<string, List<Token>>();

       public static bool Evaluate(string condition, PropertyList propMgr)
       {
            // A null or empty condition yields true and never touches the cache.
            bool returnValue = true;
            if (!string.IsNullOrEmpty(condition))
            {
                List<Token> tokens = new List<Token>();

                lock (syncLock)
                {
                    if (m_CacheTockens.ContainsKey(condition))
                    {
                        tokens = m_CacheTockens[condition];
                    }
                    else
                    {
                        tokens = Token.Tokenize(condition);
                        m_CacheTockens.Add(condition, tokens);
                    }
                }
                // Each call builds its own Parser with its own enumerator over the cached list, so
                // calls sharing one list keep separate positions.
                ExpressionNode node = Parser.Parse(tokens);
                returnValue = node.Calculate(propMgr);
            }
            return returnValue;       
        }

        /// <summary>
        /// validate the syntax of the expression string
        /// </summary>
        /// <param name="condition"></param>
        /// <returns>return error string if any errors occure, or NULL</returns>
        public static string GetSyntaxError(string condition)
        {
            string returnValue = null;

            if (!string.IsNullOrEmpty(condition))
            {
                try
                {
                    List<Token> tokens = Token.Tokenize(condition);
                    ExpressionNode node = Parser.Parse(tokens);
                }
                catch (ParsingException ex)
                {
                    // ParsingException.Message already carries the position and the offending
                    // substring. Any other exception type passes through to the caller.
                    returnValue = ex.Message;
                }
            }

            return returnValue;
        }
    }
}
