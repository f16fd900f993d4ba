/*
 * Checks that localized strings load non-empty and that a format placeholder gets its argument.
 */
using pelvatra.Core.Resources;
using Xunit;

namespace pelvatra.Core.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void MessagesComeFromTheEmbeddedResourceWithTheirArgumentsFilledIn()
        {
            Assert.False(string.IsNullOrEmpty(Localization.DialogDeleteModelMessage));
            var message = string.Format(Localization.DialogYouHaveFreeExportsLeft, 3);
            Assert.Contains("3", message);
            // A leftover "{0}" would mean the placeholder went unfilled.
            Assert.DoesNotContain("{0}", message);
        }
    }
}
