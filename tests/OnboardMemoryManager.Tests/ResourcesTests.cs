/*
 * Checks the resource texts against how the application formats them. Texts that take arguments
 * must use the first one. Texts formatted without arguments must hold no placeholders. The neutral
 * language must resolve as an en-US resource set.
 */
using System.Globalization;
using System.Resources;
using OnboardMemoryManager.Properties;
using Xunit;

namespace OnboardMemoryManager.Tests
{
    public class ResourcesTests
    {
        [Theory]
        [InlineData("Herz_Value")]
        [InlineData("Version")]
        [InlineData("Battery_Status_Text")]
        [InlineData("Click_Generic")]
        [InlineData("Action_Enable_Profile")]
        [InlineData("Profile_Label")]
        [InlineData("Slot_Count_Plural")]
        [InlineData("Save_n_profiles")]
        [InlineData("Unpair_Title")]
        public void FormattedTextsTakeTheirArgument(string key)
        {
            // Passing 7 and "x" lets a text use {0} and {1}. Containing "7" proves {0} is used,
            // and a placeholder beyond {1} would throw FormatException.
            Assert.Contains("7", string.Format(Resources.ResourceManager.GetString(key), 7, "x"));
        }

        [Theory]
        [InlineData("Slot_Count_Singular")]
        [InlineData("LiftOffDistance_Low")]
        [InlineData("LiftOffDistance_Medium")]
        [InlineData("LiftOffDistance_High")]
        public void TextsFormattedWithoutArgumentsHaveNoPlaceholder(string key)
        {
            string text = Resources.ResourceManager.GetString(key);
            // Format without arguments throws on any placeholder and turns doubled braces into
            // single ones, so equality rules out both.
            Assert.Equal(text, string.Format(text));
        }

        [Fact]
        public void NeutralLanguageIsListedAsALocale()
        {
            ResourceManager rm = new ResourceManager(typeof(Resources));
            // With tryParents false, no fallback to a parent culture is made, so the set must be
            // found for en-US itself.
            Assert.NotNull(rm.GetResourceSet(new CultureInfo("en-US"), true, false));
        }
    }
}
