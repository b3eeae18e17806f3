/*
 * Runs the basic flow: the add-on loads, a Greydwarf trophy is worn and fools Greydwarf but not
 * Skeleton, and it is drawn on the helmet attach point.
 */
using Xunit;

namespace MasterOfDisguise.Tests
{
    public class StartTests
    {
        [Fact]
        public void ScriptWearsTrophyFoolsItsFactionAndDrawsItOnTheHelmetJoint()
        {
            using var session = new Session();
            var output = session.Run("hover TrophyGreydwarf", "key Y", "enemy Greydwarf", "enemy Skeleton", "look");

            Assert.Contains("Master of Disguise 1.0.0 loaded.", session.Output);
            Assert.Contains("You put on the Greydwarf trophy.", output);
            Assert.Contains("Greydwarf: not an enemy", output);
            Assert.Contains("Skeleton: enemy", output);
            Assert.Contains("MoD_Trophy on Helmet_attach", output);
        }
    }
}
