/*
 * Evaluates one operator node of the condition tree. AND and OR combine the truth of both children
 * with short-circuiting, NOT inverts its right child, and the case-insensitivity node simply
 * calculates its right child. Every other operator compares the text of two value children,
 * lowercasing both when its parent is the case-insensitivity node. Containment, prefix, suffix and
 * regex tests act on the strings; ordering and equality use ordinal order unless both sides parse
 * as CVersion, in which case version order decides.
 */
using System;
using System.Text.RegularExpressions;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{
    /// <summary>
    /// Represents a binary operator node.
    /// </summary>
    public class NodeOperation : ExpressionNode
    {

        #region ctor
        /// <summary>
        /// Rejects any token outside the operator classes, so every NodeOperation carries one of
        /// the classes Calculate handles.
        /// </summary>
        public NodeOperation(Token token) : base(token)
        {
            switch (this.BaseToken.Class)
            {
                case Token.TokenClass.LogicalAnd:
                case Token.TokenClass.LogicalOr:
                case Token.TokenClass.LogicalNot:
                case Token.TokenClass.StringContains:
                case Token.TokenClass.StringStarts:
                case Token.TokenClass.StringEnds:
                case Token.TokenClass.StringMatches:
                case Token.TokenClass.StringCaseInsensitive:
                case Token.TokenClass.ComparisonGt:
                case Token.TokenClass.ComparisonLt:
                case Token.TokenClass.ComparisonGe:
                case Token.TokenClass.ComparisonLe:
                case Token.TokenClass.ComparisonEq:
                case Token.TokenClass.ComparisonNe:
                    break;
                default:
                    throw new ParsingException(this.BaseToken.OriginalPosition, this.BaseToken.Value, "Unexpected class of token - expected an operator token");
            }
        }
        #endregion

        #region Calculate
        public override bool Calculate(PropertyList propManager)
        {
            switch (this.BaseToken.Class)
            {
                case Token.TokenClass.LogicalAnd:
                    // && and || short-circuit: when Left decides the result, Right is never
                    // calculated. In [OS_VERSION_STRING] or [NonExistentProperty] the missing
                    // property is therefore never resolved.
                    return this.Left.Calculate(propManager) && this.Right.Calculate(propManager);
                case Token.TokenClass.LogicalOr:
                    return this.Left.Calculate(propManager) || this.Right.Calculate(propManager);
                case Token.TokenClass.LogicalNot:
                    // NOT nodes have only a Right child, set in Parser.BooleanFactor; Left stays
                    // null.
                    return !this.Right.Calculate(propManager);
                case Token.TokenClass.StringCaseInsensitive:
                    // Right is the comparison built in Parser.Term. That comparison sees this node
                    // as its Owner and lowercases its own operands.
                    return this.Right.Calculate(propManager);          
                default:                    
            
                    // Only the direct parent is checked; a comparison at the top of the tree or
                    // under AND, OR or NOT has a different Owner and stays case-sensitive.
                    bool isCaseInsensitive = Owner != null && Owner.BaseToken.Class == Token.TokenClass.StringCaseInsensitive;
                    string strLeft = GetStringValue(Left, propManager, isCaseInsensitive);
                    string strRight = GetStringValue(Right, propManager, isCaseInsensitive);

                    CVersion verLeft = null;
                    CVersion verRight = null;
                    // Version objects matter only to the ordering branch below, which needs both
                    // of them non-null to replace ordinal order.
                    if (CVersion.IsValidVersionString(strLeft))
                    {
                        verLeft = new CVersion(strLeft);
                    }
                    if (CVersion.IsValidVersionString(strRight))
                    {
                        verRight = new CVersion(strRight);
                    }

                    switch (this.BaseToken.Class)
                    {
                        case Token.TokenClass.StringContains:
                            // string.Contains compares ordinally; case-insensitivity comes only
                            // from the lowercasing above.
                            return strLeft.Contains(strRight);
                        case Token.TokenClass.StringStarts:
                            return strLeft.StartsWith(strRight, StringComparison.Ordinal);
                        case Token.TokenClass.StringEnds:
                            return strLeft.EndsWith(strRight, StringComparison.Ordinal);
                        case Token.TokenClass.StringMatches:
                            // The right operand is a regular expression pattern. A malformed
                            // pattern makes Regex.IsMatch throw ArgumentException rather than
                            // ParsingException.
                            return Regex.IsMatch(strLeft, strRight);
                        default:

                            // Ordinal order compares UTF-16 code units, so C:\patch.msp against a
                            // is negative because uppercase letters sort below lowercase.
                            int result = String.CompareOrdinal(strLeft, strRight);

                            // In case of versions, compare them as versions!
                            if ((verLeft != null) && (verRight != null))
                            {
                                // Tests expect 1.0=1.0.0 to hold, which only this branch can give,
                                // since ordinal order puts 1.0 before 1.0.0.
                                if (verLeft > verRight)
                                {
                                    result = 1;
                                }
                                else if (verLeft == verRight)
                                {
                                    result = 0;
                                }
                                else
                                {
                                    result = -1;
                                }                                
                            }

                            // Decide upon the operator
                            if (result > 0)
                            {
                                // A positive result makes >, >= and <> true, so [PATCH]>'A' gives
                                // true.
                                return this.BaseToken.Class == Token.TokenClass.ComparisonGe || this.BaseToken.Class == Token.TokenClass.ComparisonGt || this.BaseToken.Class == Token.TokenClass.ComparisonNe;
                            }
                            else if (result == 0)
                            {
                                // Equal operands satisfy =, >= and <=.
                                return this.BaseToken.Class == Token.TokenClass.ComparisonEq || this.BaseToken.Class == Token.TokenClass.ComparisonGe || this.BaseToken.Class == Token.TokenClass.ComparisonLe;
                            }
                            // A negative result makes <=, < and <> true.
                            return this.BaseToken.Class == Token.TokenClass.ComparisonLe || this.BaseToken.Class == Token.TokenClass.ComparisonLt || this.BaseToken.Class == Token.TokenClass.ComparisonNe;
                    }
            }
        }
        #endregion
        #region GetStrValue

        /// <summary>
        /// Both operands must be value nodes, and the check happens at calculation time, not parse
        /// time. A nested operation as operand raises ParsingException at that operand's token; a
        /// missing operand raises it at this operator's position.
        /// </summary>
        private string GetStringValue(ExpressionNode valueNode, PropertyList propMgr, bool caseInsensitive)
        {
            NodeValue valueNode2 = valueNode as NodeValue;

            if (valueNode2 != null)
            {
                string strValue = valueNode2.GetStringValue(propMgr);

                // Lowercasing uses the invariant culture; a null or empty value passes through
                // unchanged.
                if (caseInsensitive && !string.IsNullOrEmpty(strValue))
                {
                    strValue = strValue.ToLowerInvariant();
                }

                return strValue;
            }
            else if (valueNode != null)
            {
                throw new ParsingException(valueNode.BaseToken.OriginalPosition, valueNode.BaseToken.Value, "Unexpected class of token - expected a value token");
            }
            else
            {
                throw new ParsingException(this.BaseToken.OriginalPosition, this.BaseToken.Value, "Operation cannot determine some of operands");
            }
        }
        #endregion
    }
}
