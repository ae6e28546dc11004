/*
 * Checks two things. The port box rule is restated in a helper and checked against sample texts.
 * The string resources are checked to be complete for English, with no Danish resources of their
 * own.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using AlviZo.GeneralExtensions;
using AlviZo.StringExtensions;
using Xunit;

namespace SoftwareManager.Tests
{
    public class SettingsRulesTests
    {
        /// <summary>
        /// The rule of LicenseServerSettings.PortTextBox_TextChanged.
        /// </summary>
        private static int PortFromText(string text)
        {
            // GetNumericals(true) keeps the digits and the minus sign and drops the dot and
            // letters. "4.4a60" gives 4460, "-5" parses as -5 and clamps to 0, and 70000 clamps to
            // 65535.
            return int.Parse(text.GetNumericals(true)).Clamp(0, 65535);
        }

        [Fact]
        public void PortBoxKeepsTheDigitsAndClampsToThePortRange()
        {
            Assert.Equal(65535, PortFromText("70000"));
            Assert.Equal(0, PortFromText("-5"));
            Assert.Equal(4460, PortFromText("4.4a60"));
        }

        [Fact]
        public void EveryResourceNameHasAnEnglishStringAndEnglishIsListedAsALanguage()
        {
            var names = typeof(Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToList();
            // The count 55 fails whenever a string resource is added or removed, so it must change
            // along with the resource file.
            Assert.Equal(55, names.Count);
            foreach (PropertyInfo name in names)
            {
                Assert.False(string.IsNullOrEmpty((string)name.GetValue(null)), name.Name);
            }
            Assert.Contains("{0}", Properties.Resources.SoftwareManagerTitleVersion);
            Assert.Contains("{0}", Properties.Resources.LicenseServerCouldNotInstallKeyfileError);

            // The lookup that SoftwareManagerSettings.LanguageComboLoaded makes for each culture.
            var resources = new ResourceManager(typeof(Properties.Resources));
            // createIfNotExists is true and tryParents false, so a culture with no resources of
            // its own gets null. This is how Danish is told apart from English.
            Assert.NotNull(resources.GetResourceSet(new CultureInfo("en"), true, false));
            Assert.Null(resources.GetResourceSet(new CultureInfo("da"), true, false));
        }
    }
}
