using AlviZo.StringExtensions;
using Xunit;

namespace SoftwareManager.Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void UnescapeGivesBackWhatEscapeWasGiven()
        {
            // A Windows path holds a backslash followed by n and t, which must not come back as
            // control characters.
            string text = "C:\\new\\tools\r\n\tdone\\";

            Assert.Equal("C:\\\\new\\\\tools\\r\\n\\tdone\\\\", text.Escape());
            Assert.Equal(text, text.Escape().Unescape());
        }
    }
}
