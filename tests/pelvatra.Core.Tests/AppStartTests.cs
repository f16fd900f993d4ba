/*
 * Checks that the introduction screen's gallery command leads to the gallery when the saved
 * parameters record an accepted licence, and to the licence agreement otherwise.
 */
using MvvmCross.Platform;
using pelvatra.Core.Services.UserSettings;
using pelvatra.Core.ViewModels;
using Xunit;

namespace pelvatra.Core.Tests
{
    public class AppStartTests
    {
        [Theory]
        [InlineData(true, typeof(GalleryViewModel))]
        [InlineData(false, typeof(LicenseAgreementViewModel))]
        public void IntroductionOpensGalleryOnlyOnceLicenseIsAccepted(bool accepted, System.Type expected)
        {
            // The test platform records navigation requests, so Requests[0] is the first screen
            // asked for.
            var platform = new TestPlatform();
            Mvx.LazyConstructAndRegisterSingleton<IAppParamsService, AppParamsService>();
            Mvx.Resolve<IAppParamsService>().SaveParameters(isLicenseAccepted: accepted, showIntroVideo: false);

            var intro = new IntroductionViewModel();
            intro.Start();
            intro.OpenGalleryCommand.Execute(null);

            Assert.Equal(expected, platform.Requests[0].ViewModelType);
        }
    }
}
