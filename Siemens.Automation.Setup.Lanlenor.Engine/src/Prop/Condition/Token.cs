using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Diagnostics;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{
	/// <summary>
	/// Represents a single token of property-condition definition (expression)
	/// </summary>
    [DebuggerDisplay("{ToString()}")]
	public class Token
	{

		/// <summary>
		/// predefined set of available token-classes
		/// </summary>
		public enum TokenClass
		{
			/// <summary>
			/// EndOfLine aliases Unknown (value 0), so a token whose name matches no class also
			/// counts as end of line.
			/// </summary>
			Unknown, EndOfLine = Unknown,
			String,
			Version,
			BracketOpen,
			BracketClose,
			LogicalAnd,
			LogicalOr,
			LogicalNot,
			StringContains,
			StringStarts,
			StringEnds,
			StringMatches,
			StringCaseInsensitive,
			ComparisonGt,
			ComparisonLt,
			ComparisonGe,
			ComparisonLe,
			ComparisonEq,
			ComparisonNe,
			Property
		}

		/// <summary>
		/// index of the token in the source string
		/// </summary>
		public int OriginalPosition
		{
			get { return m_OriginalPosition; }
		}
		/// <summary>
		/// Token name / token type
		/// </summary>
		public TokenClass Class
		{
			get { return m_Class; }
		}
		/// <summary>
		/// Actual value
		/// </summary>
		public string Value
		{
			get { return m_Value; }
		}
		/// <summary>
		/// user-friednly token name
		/// </summary>
		public string Name 
		{
			get { return m_Name; }
		}

		private string m_Name;
		private string m_Value;
		private TokenClass m_Class;
		private int m_OriginalPosition;

		/// <summary>
		/// extracts the token components from the given arguments
		/// </summary>
		/// <param name="name">user-friednly token name</param>
		/// <param name="value">actual value</param>
		/// <param name="pos">position of the token in the original source</param>
		public Token(string name, string value, int pos)
		{
			m_Name = name;
			m_Value = value;
			m_OriginalPosition = pos;

			// implicitly set class to reflect the token name
			foreach (TokenClass tcl in Enum.GetValues(typeof(TokenClass)))
			{
				if (String.Compare(tcl.ToString(), name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					m_Class = tcl;
					break;
				}
			}
			
		}

		/// <summary>
		/// Returns the number of elements in the 'named groups' section of the regex-pattern
		/// </summary>
		/// <remarks>The 'named groups' section is usually placed at the very beginning of pattern, so all other elements count as 'non-named'</remarks>
		private static int s_NonNamedGroupsCount = 1;
        /// <summary>
        /// Order of the alternatives matters: longer operators must come before their prefixes
        /// ("&gt;&gt;&lt;&lt;" before "&gt;&lt;" and "&gt;&gt;", "&lt;&gt;" and "&lt;=" before
        /// "&lt;", "&gt;=" before "&gt;"). Strings end at the next single quote. Whitespace matches
        /// nothing and is skipped.
        /// </summary>
        private static string s_Pattern = "(?<string>'.*?')" //strings (constant value of StringType)
                                        + "|(?<version>[0-9]+(\\.[0-9]+)*)" //version numbers (constant )
                                        + "|(?<bracketopen>\\()" //bracket open
                                        + "|(?<bracketclose>\\))" //bracket close
                                        + "|(?<logicalAND>(?i:and))" //logical and
                                        + "|(?<logicalOR>(?i:or))" //logical or
                                        + "|(?<logicalNOT>(?i:not))" //logical not
                                        + "|(?<stringMatches>\\>\\>\\<\\<)" //string matches: e.g. "a" >><< "a"
                                        + "|(?<stringContains>\\>\\<)" //string contains: e.g. "ab cd" ><  is evaluated as "ab cd" is substring of "a b cd"
                                        + "|(?<stringStarts>\\<\\<)" //string starts: e.g. "ab" << "abc" is evaluated as "abc" starts with "ab"
                                        + "|(?<stringEnds>\\>\\>)" //string ends: e.g. "cd" >> "ab cd" is evaluated as "ab cd" ends with "cd"
                                        + "|(?<stringCaseInsensitive>\\~)" //'string matches case-insensitive' operator (modifier applied to <see cref="TokenClass.StringMatches"/>)
                                        + "|(?<comparisonNE>\\<\\>)" //'string/version is NOT equal' operator
                                        + "|(?<comparisonGE>\\>=)" //'string/version is greater or equal' operator
                                        + "|(?<comparisonLE>\\<=)" //'string/version is less or equal' operator
                                        + "|(?<comparisonGT>\\>)" //'string/version is greater than' operator
                                        + "|(?<comparisonLT>\\<)" //'string/version is less than'
                                        + "|(?<comparisonEQ>=)" //'string/version is equal' operator
                                        + "|(?<property>\\[[a-zA-Z_][a-zA-Z0-9_]*\\])"; //property (constant evaluated at runtime)
	
		/// <summary>
		/// The string will be splitted into list of tokens, ready for evaluation
		/// </summary>
		/// <param name="input">The source</param>
		public static List<Token> Tokenize(string input)
		{
			Regex regex = new Regex(s_Pattern);
			MatchCollection matchs = regex.Matches(input);

			List<Token> tokens = new List<Token>();

			foreach (Match match in matchs)
			{
				int index = 0;
				foreach (Group grp in match.Groups)
				{
					string value = grp.Value;
					bool success = grp.Success;

					// .NET numbers unnamed groups before named ones: 0 is the whole match and 1
					// the "(\.[0-9]+)" of version, so named groups start at 2. Another unnamed
					// group in the pattern requires raising s_NonNamedGroupsCount.
					if ((success == true) && (index > s_NonNamedGroupsCount))
					{
						string name = regex.GroupNameFromNumber(index);
						// All groups of one match share match.Index as the position.
						tokens.Add(new Token(name, value, match.Index));
					}

					index++; //skip group 0 since that's the enlosing group, which group value will always be identical to original string
				}
			}

			// attempt to detect missing operator by concatenating token's values and comparing it the original input
			if (String.IsNullOrEmpty(input) == false)
			{
				string clearedInput = input.Replace(" ", String.Empty);
				StringBuilder builderCleared = new StringBuilder();
				Token prevToken = null;
				foreach (Token token in tokens)
				{
					string tokenValueCleared = token.Value.Replace(" ", String.Empty);
					string nextToken = builderCleared.ToString() + tokenValueCleared;
					if (clearedInput.StartsWith(nextToken, StringComparison.Ordinal) == true)
					{
						builderCleared.Append(tokenValueCleared);
					}
					else
					{
						// Example: "[A] # = '1'" is "[A]#='1'" without spaces; after "[A]" the
						// token "=" no longer continues the prefix, so the gap from index 3 to the
						// "=" at index 4 is "#".
						int iStart = builderCleared.Length;
						int iEnd = clearedInput.IndexOf(tokenValueCleared, iStart);
						string notRecognizedSubstring = clearedInput.Substring(iStart, iEnd - iStart);

						ParsingException ex = new ParsingException(token.OriginalPosition - notRecognizedSubstring.Length, notRecognizedSubstring,
							String.Format("Substring is not recognized as valid part of expression '{0}'", input));

                        // Only a gap before a token is logged here; trailing text is thrown below
                        // without a log entry.
                        Core.MessageSender.RaiseLogMessage("ConditionParser", Core.LogMessageSeverity.Error, ex.Message, "", "Tokenize()");

						throw ex;
					}
					prevToken = token;
				}

				// Catches unmatched text after the last token, e.g. "[A]='1' x".
				if (String.CompareOrdinal(clearedInput, builderCleared.ToString()) != 0)
				{
					int startPos = 0;
					if (prevToken != null)
					{
						// Unmatched text starts after the last token; with no tokens at all, the
						// whole input is reported from position 0.
						startPos = prevToken.OriginalPosition + prevToken.Value.Length;
					}
					throw new ParsingException(startPos, input.Substring(startPos, input.Length - startPos),
						String.Format("Substring is not recognized as valid part of expression '{0}'", input));
				}
			}

			return tokens;
		}

		/// <summary>
        /// formats token-name and the value to human-readable string
		/// </summary>
		public override string ToString()
		{
			return String.Format("{0}: {1}", Class, Value);
		}

	}
}
