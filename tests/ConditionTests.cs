using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition;
using Xunit;

namespace Lanlenor.Tests
{
    // Expected values as in the maker's own table, Prop/Condition/ConditionTest.cs.
    public class ConditionTests
    {
        private static PropertyList Properties()
        {
            PropertyList props = new PropertyList();
            new Property("PATCH", @"C:\patch.msp", props);
            new Property("RAM", "1550", props);
                        new Property("VerComplex10", "01.00.00.00_10.00.00.01", props);
            new Property("VerComplex11", "01.00.00.00_11.00.00.01", props);
            return props;
        }

        [Fact]
        public void EvaluatesAConditionOnProperties()
        {
            Assert.True(ConditionEvaluator.Evaluate("[RAM]>=1024 AND ([PATCH]>>'.msp' OR [Missing]) AND NOT [RAM]=1", Properties()));
            Assert.False(ConditionEvaluator.Evaluate("[RAM]>=1024 AND [Missing]", Properties()));
        }

        [Theory]
        [InlineData("1.0=1.0.0", true)]              // versions: missing parts count as 0
        [InlineData("[RAM]>'10000'", false)]         // numbers compare as versions, not as text
        [InlineData("[VerComplex10]=[VerComplex11]", false)] // technical versions after '_' differ
        [InlineData("[VerComplex10]>1", true)]
        [InlineData("[PATCH]>'a'", false)]           // text: ordinal
        [InlineData("[PATCH]~>'a'", true)]           // ~ compares case-insensitively
        [InlineData("[PATCH]~><'MSP'", true)]
        [InlineData("[PATCH]<<'C:'", true)]
        [InlineData("'Mamma'>><<'mm'", true)]        // regular expression match
        public void ComparesVersionsAndTexts(string condition, bool expected)
        {
            Assert.Equal(expected, ConditionEvaluator.Evaluate(condition, Properties()));
        }

        [Theory]
        [InlineData("", true)]                       // no condition: true
        [InlineData("'34' And Not '35'", false)]
        [InlineData("'1' or '' and ''", true)]       // AND binds before OR
        [InlineData("NOT[VerComplex10]<2", false)]   // NOT takes the whole comparison
        [InlineData("[Missing]=''", true)]           // a missing property is empty
        public void CombinesTermsLogically(string condition, bool expected)
        {
            Assert.Equal(expected, ConditionEvaluator.Evaluate(condition, Properties()));
        }

        [Theory]
        [InlineData("werwe", 0)]
        [InlineData("1.0=(1.0.0 and 1) = 1", 4)]
        [InlineData("[VerComplex10]<2 NOT", 17)]
        [InlineData("'34' And Not", -1)]             // unexpected end
        public void RejectsMalformedConditions(string condition, int position)
        {
            ParsingException ex = Assert.Throws<ParsingException>(() => ConditionEvaluator.Evaluate(condition, Properties()));
            Assert.Equal(position, ex.Position);
            Assert.NotNull(ConditionEvaluator.GetSyntaxError(condition));
        }
    }
}
