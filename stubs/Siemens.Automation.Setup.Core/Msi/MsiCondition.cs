// Stand-in for the condition evaluator of msi.dll (MsiEvaluateCondition) of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Siemens.Automation.Setup.Core.Msi.Interop
{
    /// <summary>
    /// Evaluates Windows Installer conditional statements: properties, %environment, $/? component and &amp;/! feature
    /// states, integers, "strings", the comparisons = &lt;&gt; &gt; &gt;= &lt; &lt;= &gt;&lt; &lt;&lt; &gt;&gt; (each with ~ for
    /// ignoring case), Not, And, Or, Xor, Eqv, Imp and parentheses.
    /// </summary>
    internal class MsiCondition
    {
        #region Fields

        private readonly string m_Text;
        private readonly Func<char, string, string> m_Resolve;
        private int m_Pos;

        #endregion

        #region Construction

        /// <param name="text">The condition.</param>
        /// <param name="resolve">Value of a symbol: prefix ('\0' for a property, '%', '$', '?', '&amp;', '!') and name; null if unknown.</param>
        private MsiCondition(string text, Func<char, string, string> resolve)
        {
            m_Text = text;
            m_Resolve = resolve;
        }

        #endregion

        #region Public

        /// <summary>Evaluates; returns the MSICONDITION value: 0 false, 1 true, 2 empty, 3 syntax error.</summary>
        public static int Evaluate(string condition, Func<char, string, string> resolve)
        {
            if (string.IsNullOrWhiteSpace(condition))
                return 2;
            MsiCondition c = new MsiCondition(condition, resolve);
            try
            {
                bool result = c.ParseImp();
                c.SkipBlanks();
                if (c.m_Pos < c.m_Text.Length)
                    return 3;
                return result ? 1 : 0;
            }
            catch (FormatException)
            {
                return 3;
            }
        }

        #endregion

        #region Parser

        private bool ParseImp()
        {
            bool left = ParseEqv();
            while (Keyword("Imp"))
            {
                bool right = ParseEqv();
                left = !left || right;
            }
            return left;
        }

        private bool ParseEqv()
        {
            bool left = ParseXor();
            while (Keyword("Eqv"))
                left = left == ParseXor();
            return left;
        }

        private bool ParseXor()
        {
            bool left = ParseOr();
            while (Keyword("Xor"))
                left = left ^ ParseOr();
            return left;
        }

        private bool ParseOr()
        {
            bool left = ParseAnd();
            while (Keyword("Or"))
            {
                bool right = ParseAnd();
                left = left || right;
            }
            return left;
        }

        private bool ParseAnd()
        {
            bool left = ParseNot();
            while (Keyword("And"))
            {
                bool right = ParseNot();
                left = left && right;
            }
            return left;
        }

        private bool ParseNot()
        {
            if (Keyword("Not"))
                return !ParseNot();
            return ParseComparison();
        }

        private bool ParseComparison()
        {
            SkipBlanks();
            if (Peek() == '(')
            {
                m_Pos++;
                bool inner = ParseImp();
                SkipBlanks();
                if (Peek() != ')')
                    throw new FormatException("')' expected");
                m_Pos++;
                return inner;
            }
            Operand left = ParseOperand();
            string op = ParseOperator();
            if (op == null)
                return left.IsInteger ? left.Integer != 0 : !string.IsNullOrEmpty(left.Text);
            return Compare(left, op, ParseOperand());
        }

        private Operand ParseOperand()
        {
            SkipBlanks();
            char c = Peek();
            if (c == '"')
            {
                int end = m_Text.IndexOf('"', m_Pos + 1);
                if (end < 0)
                    throw new FormatException("unterminated string");
                Operand s = new Operand { Text = m_Text.Substring(m_Pos + 1, end - m_Pos - 1), IsLiteralString = true };
                m_Pos = end + 1;
                return s;
            }
            if (char.IsDigit(c) || (c == '-' && m_Pos + 1 < m_Text.Length && char.IsDigit(m_Text[m_Pos + 1])))
            {
                int start = m_Pos++;
                while (char.IsDigit(Peek()))
                    m_Pos++;
                return Operand.FromText(m_Text.Substring(start, m_Pos - start), true);
            }
            char prefix = '\0';
            if ("%$?&!".IndexOf(c) >= 0 && c != '\0')
            {
                prefix = c;
                m_Pos++;
            }
            string name = ParseIdentifier();
            if (name == null)
                throw new FormatException("operand expected at " + m_Pos);
            return Operand.FromText(m_Resolve(prefix, name) ?? string.Empty, false);
        }

        private string ParseIdentifier()
        {
            int start = m_Pos;
            while (m_Pos < m_Text.Length && (char.IsLetterOrDigit(m_Text[m_Pos]) || m_Text[m_Pos] == '_' || m_Text[m_Pos] == '.'))
                m_Pos++;
            return m_Pos > start ? m_Text.Substring(start, m_Pos - start) : null;
        }

        private string ParseOperator()
        {
            SkipBlanks();
            int start = m_Pos;
            bool ignoreCase = Peek() == '~';
            if (ignoreCase)
                m_Pos++;
            foreach (string op in new[] { "<>", ">=", "<=", "><", "<<", ">>", "=", "<", ">" })
            {
                if (string.CompareOrdinal(m_Text, m_Pos, op, 0, op.Length) == 0)
                {
                    m_Pos += op.Length;
                    return (ignoreCase ? "~" : "") + op;
                }
            }
            m_Pos = start;
            return null;
        }

        private bool Keyword(string word)
        {
            SkipBlanks();
            if (string.Compare(m_Text, m_Pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            int end = m_Pos + word.Length;
            if (end < m_Text.Length && (char.IsLetterOrDigit(m_Text[end]) || m_Text[end] == '_'))
                return false;
            m_Pos = end;
            return true;
        }

        private void SkipBlanks()
        {
            while (m_Pos < m_Text.Length && char.IsWhiteSpace(m_Text[m_Pos]))
                m_Pos++;
        }

        private char Peek()
        {
            return m_Pos < m_Text.Length ? m_Text[m_Pos] : '\0';
        }

        #endregion

        #region Comparison

        private static bool Compare(Operand a, string op, Operand b)
        {
            bool ignoreCase = op.StartsWith("~");
            op = op.TrimStart('~');
            if (!a.IsLiteralString && !b.IsLiteralString && a.IsInteger && b.IsInteger)
            {
                switch (op)
                {
                    case "=": return a.Integer == b.Integer;
                    case "<>": return a.Integer != b.Integer;
                    case ">": return a.Integer > b.Integer;
                    case ">=": return a.Integer >= b.Integer;
                    case "<": return a.Integer < b.Integer;
                    case "<=": return a.Integer <= b.Integer;
                    case "><": return (a.Integer & b.Integer) != 0;
                    case "<<": return (int)((uint)a.Integer >> 16) == b.Integer;
                    case ">>": return (a.Integer & 0xFFFF) == b.Integer;
                }
            }
            if ((a.IsIntegerLiteral && !b.IsInteger) || (b.IsIntegerLiteral && !a.IsInteger))
                return op == "<>"; // string against integer
            StringComparison cmp = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string x = a.Text, y = b.Text;
            switch (op)
            {
                case "=": return string.Equals(x, y, cmp);
                case "<>": return !string.Equals(x, y, cmp);
                case ">": return string.Compare(x, y, cmp) > 0;
                case ">=": return string.Compare(x, y, cmp) >= 0;
                case "<": return string.Compare(x, y, cmp) < 0;
                case "<=": return string.Compare(x, y, cmp) <= 0;
                case "><": return x.IndexOf(y, cmp) >= 0;
                case "<<": return x.StartsWith(y, cmp);
                case ">>": return x.EndsWith(y, cmp);
            }
            throw new FormatException("unknown operator " + op);
        }

        private class Operand
        {
            public string Text;
            public bool IsLiteralString;
            public bool IsInteger;
            public bool IsIntegerLiteral;
            public int Integer;

            public static Operand FromText(string text, bool literal)
            {
                Operand o = new Operand { Text = text, IsIntegerLiteral = literal };
                o.IsInteger = int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out o.Integer);
                return o;
            }
        }

        #endregion
    }
}
