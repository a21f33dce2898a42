/*
 * Builds an expression tree from a token list by recursive descent over a single enumerator.
 * Expression handles OR chains, BooleanTerm handles AND chains, BooleanFactor reads an optional
 * single NOT, and Term reads either a parenthesised Expression or a value with an optional
 * comparison. NOT binds tighter than AND, and AND tighter than OR, so a or b and c becomes a or (b
 * and c). Each method inspects the current token, consumes tokens only through Match, and leaves
 * the enumerator on the first token it does not use; any mismatch throws ParsingException via
 * Error.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;


namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{
    public class Parser
    {
        /// <summary>
        /// The cursor shared by all grammar methods. It lives in a per-call Parser, so two parses
        /// of the same cached list do not disturb each other.
        /// </summary>
        private IEnumerator<Token> m_Enumerator;

        public static ExpressionNode Parse(List<Token> tokens)
        {
            Parser machine = new Parser();
            return machine.DoParsing(tokens);
        }

        private Parser(){}

        private ExpressionNode DoParsing(List<Token> tokens)
        {
            ExpressionNode returnValue = null;

            if (tokens != null && tokens.Count > 0)
            {
                m_Enumerator = tokens.GetEnumerator();
                // Places the cursor on the first token before any grammar rule reads Current.
                m_Enumerator.MoveNext();
                returnValue = Expression();
                // The list must end in an EndOfLine token right after a complete expression; any
                // leftover token is reported at its own position.
                if (TypeOfToken() != Token.TokenClass.EndOfLine)
                {
                    Error();
                }
            }
            else
            {
                // A null or empty list becomes a Version node with text 1, which calculates to
                // true.
                returnValue = NodeFactory.CreateNode(new Token(Token.TokenClass.Version.ToString(), "1", 0));
            }

            return returnValue;
        }

        /// <summary>
        /// Advances only on an exact class match; otherwise Error reports the current token.
        /// </summary>
        private void Match(Token.TokenClass tokenClass)
        {
            if (TypeOfToken() == tokenClass)
            {
                m_Enumerator.MoveNext();
            }
            else
            {
                Error();
            }
        }

        private Token.TokenClass TypeOfToken()
        {
            // Unknown means there is no current token, for example past the end. No grammar rule
            // accepts it, so the caller ends in Error.
            Token.TokenClass returnValue = Token.TokenClass.Unknown;

            if (m_Enumerator != null)
            {
                if (m_Enumerator.Current != null)
                {
                    returnValue = m_Enumerator.Current.Class;
                }
            }

            return returnValue;
        }

        private ExpressionNode Expression()
        {
            ExpressionNode term;
            ExpressionNode node;          

            term = BooleanTerm();
            // Each OR makes the tree built so far its left child, so a or b or c groups as (a or
            // b) or c.
            while (TypeOfToken() == Token.TokenClass.LogicalOr)
            {
                node = CreateCurrentNode();
                node.AddLeft(term);
                term = node;

                Match(Token.TokenClass.LogicalOr);
                term.AddRight(BooleanTerm());
            }

            return term;
        }

        private ExpressionNode BooleanTerm()
        {
            ExpressionNode factor;

            factor = BooleanFactor();
            // Same left-grouping as OR, one level tighter: a and b and c becomes (a and b) and c.
            while (TypeOfToken() == Token.TokenClass.LogicalAnd)
            {
                ExpressionNode node = CreateCurrentNode();
                node.AddLeft(factor);
                factor = node;

                Match(Token.TokenClass.LogicalAnd);
                node.AddRight(BooleanFactor());
            }

            return factor;
        }

        private ExpressionNode BooleanFactor()
        {
            ExpressionNode notNode = null;
            ExpressionNode term;

            // Only one NOT is read; NOT NOT x reaches Term with a NOT token and fails there.
            if (TypeOfToken() == Token.TokenClass.LogicalNot)
            {
                notNode = CreateCurrentNode();
                Match(Token.TokenClass.LogicalNot);
            }
            if (notNode != null)
            {
                // The operand goes to Right because NodeOperation calculates NOT from its Right
                // child.
                notNode.AddRight(Term());
            }
            else
            {
                notNode = Term();
            }

            return notNode;
        }
        
        /// <summary>
        /// Must list the same classes as Operator. StringCaseInsensitive is absent because Term
        /// checks for it first.
        /// </summary>
        private bool IsOperator()
        {
            switch (TypeOfToken())
            {
                case Token.TokenClass.ComparisonEq:
                case Token.TokenClass.ComparisonGt:
                case Token.TokenClass.ComparisonLt:
                case Token.TokenClass.ComparisonNe:

                case Token.TokenClass.ComparisonGe:
                case Token.TokenClass.ComparisonLe:
                
                case Token.TokenClass.StringContains:
                case Token.TokenClass.StringEnds:
                case Token.TokenClass.StringMatches:
                case Token.TokenClass.StringStarts:
                    return true;
                default:
                    return false;
            }
        }



        private ExpressionNode CreateCurrentNode()
        {
            return NodeFactory.CreateNode(m_Enumerator.Current);
        }

        private ExpressionNode Term()
        {
            ExpressionNode node = null;

            switch (TypeOfToken())
            {
                case Token.TokenClass.String:
                case Token.TokenClass.Version:
                case Token.TokenClass.Property:
                    node = Value();
                    // For value ~ op value, the result is the case node with the comparison as its
                    // Right child, and the two values as the comparison's children. The comparison
                    // finds the case node as its Owner during calculation.
                    if (TypeOfToken() == Token.TokenClass.StringCaseInsensitive)
                    {
                        ExpressionNode caseNode = CreateCurrentNode();
                        Match(Token.TokenClass.StringCaseInsensitive);

                        ExpressionNode newNode = Operator();
                        caseNode.AddRight(newNode);
                        newNode.AddLeft(node);
                        newNode.AddRight(Value());

                        node = caseNode;
                    }
                    else if (IsOperator())
                    {
                        ExpressionNode newNode = Operator();

                        newNode.AddLeft(node);
                        node = newNode;
                        // The right operand must be a single value, so comparisons never chain or
                        // take brackets.
                        node.AddRight(Value());
                    }
                    break;
                // The brackets only regroup; their content is a full Expression with OR, AND and
                // NOT.
                case Token.TokenClass.BracketOpen:
                    Match(Token.TokenClass.BracketOpen);
                    node = Expression();
                    Match(Token.TokenClass.BracketClose);
                    break;
                default:
                    Error();
                    break;
            }

            return node;
        }

        private ExpressionNode Value()
        {
            ExpressionNode node = null;
            switch (TypeOfToken())
            {
                case Token.TokenClass.Version:
                case Token.TokenClass.String:
                case Token.TokenClass.Property:
                    node = CreateCurrentNode();
                    // Always matches, because the class is read from the current token itself.
                    Match(TypeOfToken());
                    break;
                default:
                    Error();
                    break;
            }
            return node;
        }

        private ExpressionNode Operator()
        {
            ExpressionNode node = null;

            switch (TypeOfToken())
            {
                case Token.TokenClass.ComparisonEq:
                case Token.TokenClass.ComparisonGt:
                case Token.TokenClass.ComparisonLt:
                case Token.TokenClass.ComparisonNe:

                case Token.TokenClass.ComparisonGe:
                case Token.TokenClass.ComparisonLe:

                case Token.TokenClass.StringContains:
                case Token.TokenClass.StringEnds:
                case Token.TokenClass.StringMatches:
                case Token.TokenClass.StringStarts:
                    node = CreateCurrentNode();
                    Match(TypeOfToken());
                    break;
                default:
                    Error();
                    break;
            }

            return node;
        }

        private void Error()
        {
            // These defaults apply when no current token exists: position -1 and an end-of-line
            // message. Otherwise the token's position and text are used.
            int position = -1;
            string expected = "...";
            string message = "Unexpected End of Line";
            if (m_Enumerator != null)
            {
                if (m_Enumerator.Current != null)
                {
                    position = m_Enumerator.Current.OriginalPosition;
                    expected = m_Enumerator.Current.Value;
                    message = "Unexpected Token";
                }
            }

            throw new ParsingException(position, expected, message);
        }
    }
}
