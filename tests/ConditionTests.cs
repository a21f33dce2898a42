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
            // The constructor is given the list, and only the list is returned, so the test relies
            // on the Property adding itself to it.
            new Property("VerComplex10", "01.00.00.00_10.00.00.01", props);
            return props;
        }

        [Theory]
        [InlineData("", true)]                       // no condition: true
        [InlineData("'34' And Not '35'", false)]
        [InlineData("'1' or '' and ''", true)]       // AND binds before OR
        [InlineData("NOT[VerComplex10]<2", false)]   // NOT takes the whole comparison
        [InlineData("[Missing]=''", true)]           // a missing property is empty
        public void CombinesTermsLogically(string condition, bool expected)
        {
            // Each case gets a new list, so no case sees properties set by another.
            Assert.Equal(expected, ConditionEvaluator.Evaluate(condition, Properties()));
        }
    }
}
