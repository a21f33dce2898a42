/*
 * Holds one literal, version or property-reference token and turns it into text. Quoted strings
 * lose their first and last character, version text is used as is, and property references are
 * passed whole to the property list for placeholder resolution. As a condition on its own, the
 * node is true exactly when that text is non-empty.
 */
using System;
using Siemens.Automation.Setup.Core;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{
    /// <summary>
    /// Represents a value node, such as a property placeholder, strings, or version information
    /// string values are dequoted.
    /// </summary>
    public class NodeValue : ExpressionNode
    {
        #region ctor
        public NodeValue(Token token) : base(token)
        {
            switch (this.BaseToken.Class)
            {
                case Token.TokenClass.Version:
                case Token.TokenClass.String:
                case Token.TokenClass.Property:
                    break;
                default:
                    throw new ParsingException(this.BaseToken.OriginalPosition, this.BaseToken.Value, "Unexpected class of token - expected a value token");
            }
        }
        #endregion

        #region GetStringValue
        public string GetStringValue(PropertyList propManager)
        {
            // Checked before the token class, so even a literal string needs a property list.
            if(propManager == null)
                throw new ArgumentNullException("propManager");
            string strValue = null;
            switch (this.BaseToken.Class)
            {
                case Token.TokenClass.String:
                    // Drops the surrounding quotes: 'msp' becomes msp, and '' becomes an empty
                    // string, which counts as false.
                    strValue = this.BaseToken.Value.Substring(1, this.BaseToken.Value.Length - 2);
                    break;
                case Token.TokenClass.Version:
                    strValue = this.BaseToken.Value;
                    break;
                case Token.TokenClass.Property:
                    // The whole token text, brackets included, is resolved; in the tests [PATCH]
                    // yields C:\patch.msp.
                    strValue = propManager.ResolvePlaceholders(this.BaseToken.Value);
                    break;
            }
            return strValue;
        }
        #endregion

        #region Calculate
        /// <summary>
        /// A string value is simply TRUE when not null and not empty
        /// </summary>
        /// <param name="propManager"></param>
        /// <returns></returns>
        public override bool Calculate(PropertyList propManager)
        {
            // An unset property resolves to empty or null and so is false, as the
            // NonExistentProperty test case expects.
            return !string.IsNullOrEmpty(this.GetStringValue(propManager));
        }
        #endregion
    }
}
