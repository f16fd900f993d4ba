/*
 * Runs the intro screen. On start it reads the saved flags for showing the intro video and for
 * license acceptance, then waits 3 s when the video is due or 1.5 s otherwise. After the wait it
 * either raises ShowVideo for the view or moves on by itself through OpenGalleryCommand. That
 * command routes to the gallery when the license was accepted and to the license screen when not.
 * It also clears the video flag, so the video plays at most once.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

#pragma warning disable 1998

namespace pelvatra.Core.ViewModels
{
    using Services.Database.Data;
    using Services.UserSettings;
    using Services.Analytics;

    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;

    using Resources;

    public class IntroductionViewModel : MvxViewModel
    {
        public override void Start()
        {
            analyticsService.TrackScreenView("Introduction");
            var appParams = appParamsService.GetParameters();
            needToShowVideo = appParams.ShowIntroVideo;
            isLicenseAccepted = appParams.IsLicenseAccepted;
            // The call is not awaited. Start returns at once and the delay runs in the background.
            ShowVideoAfterDelay(needToShowVideo ? 3000 : 1500);
            
            base.Start();
        }

        public ICommand OpenGalleryCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The flag is saved only when it was set, so later launches skip both the
                    // video and the longer 3000 ms wait.
                    if (needToShowVideo)
                        appParamsService.SaveParameters(showIntroVideo: false);
                    if (isLicenseAccepted)
                    {
                        ShowViewModel<GalleryViewModel>();
                    }
                    else
                    {
                        ShowViewModel<LicenseAgreementViewModel>();
                    }
                    
                });
            }
        }

        public string WelcomeLabelPart1
        {
            get { return Localization.IntroWelcomePart1; }
        }

        public string WelcomeLabelPart2
        {
            get { return Localization.IntroWelcomePart2; }
        }

        public string WelcomeLabelPart3
        {
            get { return Localization.IntroWelcomePart3; }
        }
        public string SkipVideoButtonLabel
        {
            get { return Localization.IntroSkipVideo; }
        }

        public event Action ShowVideo;

        #region Private members
        /// <summary>
        /// This is async void, so an exception after the delay is not observed by Start. If the
        /// video is due but the view has not subscribed to ShowVideo, the screen goes straight on
        /// to the next one and the flag is cleared without the video being shown.
        /// </summary>
        async void ShowVideoAfterDelay(int delayInMs)
        {
            await Task.Delay(delayInMs);

            if (needToShowVideo 
                && ShowVideo != null)
            {
                ShowVideo();
            }
            else
            {
                OpenGalleryCommand.Execute(null);
            }
        }

        /// <summary>
        /// These services are resolved from the IoC container when the object is constructed, so
        /// both must be registered before this view model is created.
        /// </summary>
        readonly Services.Analytics.IAnalyticsService analyticsService = 
            Mvx.Resolve<Services.Analytics.IAnalyticsService>();

        readonly Services.UserSettings.IAppParamsService appParamsService =
            Mvx.Resolve<Services.UserSettings.IAppParamsService>();
        #endregion

        private bool needToShowVideo = false;
        private bool isLicenseAccepted = false;
    }
}
