/*
 * Turns a token into a tree node. Every operator class, including NOT and the case-insensitivity
 * marker, becomes a NodeOperation; strings, versions and property references become a NodeValue;
 * and a null token yields null. Any other class, such as a bracket or end of line, raises a
 * ParsingException at the token's position.
 */
using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{
    /// <summary>
    /// Creates expression nodes
    /// </summary>
    public class NodeFactory
    {
        public static ExpressionNode CreateNode(Token token)
        {
            ExpressionNode returnValue = null;

            // A null token returns null rather than throwing.
            if (token != null)
            {
                switch (token.Class)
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
                        // This list must match the classes the NodeOperation constructor accepts,
                        // since that constructor throws for any other class.
                        returnValue = new NodeOperation(token); break;

                    case Token.TokenClass.String:
                    case Token.TokenClass.Version:
                    case Token.TokenClass.Property:
                        returnValue = new NodeValue(token); break;
                    default:
                        // The message names the token class, and the exception carries the token's
                        // position and text.
                        throw new ParsingException(token.OriginalPosition, token.Value, "ExpressionNode from this token is imposible: " + token.Class);
                }
            }

            return returnValue;
        }
    }
}
