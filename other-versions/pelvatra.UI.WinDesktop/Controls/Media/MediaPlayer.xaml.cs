/*
 * Hosts a media element with play/pause, mute, a seek slider, timed subtitles and an optional
 * poster image shown before playback. A 500 ms dispatcher timer copies the playback position into
 * the slider and asks Subtitles for the text at that time, fading the label in when the text
 * changes. Pressing the slider pauses those updates until release, when the slider value becomes
 * the new position. When media opens, the controls and subtitle label are placed over the bottom
 * of the drawn video. When media ends, it is rewound and paused, the poster returns and MediaEnded
 * is raised.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace pelvatra.UI.WinDesktop.Controls.Media
{
    /// <summary>
    /// Interaction logic for MediaPlayer.xaml
    /// </summary>
    public partial class MediaPlayer : UserControl
    {
        #region Fields

        /// <summary>
        /// Tracks the state set by Play, Pause and the end-of-media handler; it is not read back
        /// from the media element.
        /// </summary>
        public static DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof(bool), typeof(MediaPlayer), new FrameworkPropertyMetadata(false));

        public static DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(MediaPlayer), new PropertyMetadata(Stretch.Uniform));

        public static DependencyProperty IsProgressBarVisibleProperty =
            DependencyProperty.Register("IsProgressBarVisible", typeof(bool), typeof(MediaPlayer), new PropertyMetadata(true));

        public static DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaPlayer), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Its setter forces false while no poster Uri is stored, so it can only become true after
        /// SetFirstFrameImage stored a non-null image.
        /// </summary>
        public static DependencyProperty IsFirstFrameVisibleProperty =
            DependencyProperty.Register("IsFirstFrameVisible", typeof(bool), typeof(MediaPlayer), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Started in the constructor and again on Loaded, stopped on Unloaded.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// True between mouse-down and mouse-up on the slider, so the tick does not overwrite the
        /// value being dragged.
        /// </summary>
        private bool isSliderMoving = false;

        private Subtitles subtitles = new Subtitles();

        /// <summary>
        /// Built once in the constructor and begun on subtitlesLabel whenever new non-blank
        /// subtitle text appears.
        /// </summary>
        private Storyboard subtitleFadeInAnimation = new Storyboard();

        /// <summary>
        /// Null means no poster; the IsFirstFrameVisible setter reads it.
        /// </summary>
        private Uri firstFrameImageUri = null;

        #endregion

        #region Construction

        public MediaPlayer()
        {
            this.InitializeComponent();

            // At this interval the slider and subtitles can trail the real position by up to half
            // a second.
            this.timer.Interval = TimeSpan.FromMilliseconds(500);
            this.timer.Tick += ontick;
            this.timer.Start();
            // mediaPlayer_Loaded restarts the timer, so a control that is unloaded and loaded
            // again resumes updating.
            this.Unloaded += (o, e) => this.timer.Stop();

            var fadeInAnimation = new DoubleAnimation
            {
                From = 0.0f,
                To = 1.0f,
                Duration = TimeSpan.FromMilliseconds(500)
            };

            // Only the property is set here; the element is passed later to Begin in ontick.
            Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath("Opacity"));

            this.subtitleFadeInAnimation.Children.Add(fadeInAnimation);
        }

        #endregion

        #region Public Methods

        public void Play()
        {
            this.media.Play();
            this.IsPlaying = true;
            // Hides the poster once playback starts.
            this.IsFirstFrameVisible = false;
        }

        public void Pause()
        {
            this.media.Pause();
            this.IsPlaying = false;
        }

        public void Load(Uri mediaUri, string subtitleFile)
        {
            this.Source = mediaUri;
            // Subtitles.Load catches its own errors, so a bad subtitle file does not stop the
            // source from being set.
            this.subtitles.Load(subtitleFile);
        }

        public void SetFirstFrameImage(Uri imageUri, string title = null, string description = null)
        {
            // Stored before IsFirstFrameVisible is set below, because that setter checks this
            // field.
            this.firstFrameImageUri = imageUri;

            if (imageUri != null)
            {
                try
                {
                    BitmapImage src = new BitmapImage();
                    src.BeginInit();
                    src.UriSource = imageUri;
                    src.EndInit();
                    this.firstFrameImage.Source = src;
                    // Shows the poster only when nothing is playing and the position is still at
                    // the start.
                    this.IsFirstFrameVisible = !this.IsPlaying && this.media.Position == TimeSpan.Zero;
                }
                catch (Exception ex)
                {
                    MvvmCross.Platform.Mvx.Error("Exception during set first frame image for video: {0}", ex);
                    // Clearing the Uri makes the IsFirstFrameVisible setter yield false until
                    // another image loads.
                    this.firstFrameImageUri = null;
                    this.IsFirstFrameVisible = false;
                }
            }
            else
            {
                this.IsFirstFrameVisible = false;
            }

            // Labels are set whatever happened to the image; null arguments clear them.
            this.firstFrameLabel1.Content = title;
            this.firstFrameLabel2.Text = description;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads and writes the media element directly; the slider follows only on the next tick.
        /// </summary>
        public TimeSpan Position {
            get
            {
                return this.media.Position;
            }
            set
            {
                this.media.Position = value;
            }
        }

        public bool IsPlaying
        {
            get { return (bool)this.GetValue(IsPlayingProperty); }
            set { this.SetValue(IsPlayingProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)this.GetValue(StretchProperty); }
            set { this.SetValue(StretchProperty, value); }
        }

        public bool IsProgressBarVisible
        {
            get { return (bool)this.GetValue(IsProgressBarVisibleProperty); }
            set { this.SetValue(IsProgressBarVisibleProperty, value); }
        }

        public Uri Source
        {
            get { return (Uri)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        public bool IsFirstFrameVisible
        {
            get { return (bool)this.GetValue(IsFirstFrameVisibleProperty); }
            set { this.SetValue(IsFirstFrameVisibleProperty, value && this.firstFrameImageUri != null); }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised after the media has been rewound and paused.
        /// </summary>
        public event Action MediaEnded;

        #endregion

        #region Private Methods

        /// <summary>
        /// Slider values are milliseconds, matching the Maximum set in media_MediaOpened.
        /// </summary>
        private void ontick(object sender, EventArgs e)
        {
            if (!this.isSliderMoving)
            {
                var time = this.media.Position.TotalMilliseconds;
                this.slider.Value = time;

                var subtitle = subtitles.GetStringForTime(time);
                // The fade restarts only when the text is non-blank and differs from what is
                // shown, so the same subtitle across ticks does not flash again; blank text clears
                // the label without animation.
                if(!string.IsNullOrWhiteSpace(subtitle) && string.Compare((this.subtitlesLabel.Content as string), subtitle) != 0)
                {
                    this.subtitleFadeInAnimation.Begin(this.subtitlesLabel);
                }
                this.subtitlesLabel.Content = subtitle;
            }
        }

        /// <summary>
        /// Sets the slider range from zero to the duration in milliseconds and places the overlays.
        /// </summary>
        private void media_MediaOpened(object sender, RoutedEventArgs e)
        {
            this.slider.Minimum = 0;
            this.slider.Maximum = this.media.NaturalDuration.TimeSpan.TotalMilliseconds;

            var videoHeight = this.media.NaturalVideoHeight;
            var videoWidth = this.media.NaturalVideoWidth;

            // Zero dimensions, as with audio-only media, leave the layout unchanged.
            if (videoHeight != 0 && videoWidth != 0)
            {

                // For Grid 1000x800 and video 1920x1080: ratios 0.52 and 0.74, scale 0.52, video
                // drawn 1000x562.5 with 118.75 of space above, bottom edge at 681.25; the
                // controls' top margin is 681.25 minus their height, the subtitles 150 higher.
                if (this.Stretch == Stretch.Uniform)
                {
                    var w_ratio = this.contentGrid.ActualWidth / videoWidth;
                    var h_ratio = this.contentGrid.ActualHeight / videoHeight;

                    var scale = Math.Min(w_ratio, h_ratio);

                    this.controlsGrid.Width = videoWidth * scale;
                    this.controlsGrid.Margin = new Thickness(0, (this.contentGrid.ActualHeight - videoHeight * scale) / 2.0f + videoHeight * scale - this.controlsGrid.ActualHeight, 0, 0);

                    this.subtitlesLabel.Margin = new Thickness(0, (this.contentGrid.ActualHeight - videoHeight * scale) / 2.0f + videoHeight * scale - this.controlsGrid.ActualHeight - 150, 0, 0);
                }
                else
                {
                    // Any other stretch treats the whole grid as the video area: controls at its
                    // bottom, subtitles 200 above the grid's bottom.
                    this.controlsGrid.Width = this.contentGrid.ActualWidth;
                    this.controlsGrid.Margin = new Thickness(0, this.contentGrid.ActualHeight - this.controlsGrid.ActualHeight, 0, 0);

                    this.subtitlesLabel.Margin = new Thickness(0, this.contentGrid.ActualHeight - 200, 0, 0);
                }
            }
        }
        
        private void media_MediaEnded(object sender, RoutedEventArgs e)
        {
            this.IsPlaying = false;
            // Rewinding to zero before pausing also satisfies the position check
            // SetFirstFrameImage uses.
            this.media.Position = new TimeSpan(0, 0, 0);
            this.media.Pause();

            this.IsFirstFrameVisible = true;

            if (this.MediaEnded != null)
                this.MediaEnded();
        }

        private void slider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Rounds the slider's millisecond value to an int before building the seek position.
            int SliderValue = System.Convert.ToInt32(this.slider.Value);

            this.media.Position = new TimeSpan(0, 0, 0, 0, SliderValue);
            // Cleared after seeking so the next tick reads the new position.
            this.isSliderMoving = false;
        }

        private void slider_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.isSliderMoving = true;
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsPlaying)
                Pause();
            else
                Play();
        }

        /// <summary>
        /// Play then Pause leaves the media paused and IsPlaying false; Play hid the poster, so it
        /// is requested again, taking effect only if an image was set.
        /// </summary>
        private void mediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            this.timer.Start();
            this.Play();
            this.Pause();
            this.IsFirstFrameVisible = true;
        }

        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            this.media.IsMuted = !this.media.IsMuted;
        }

        #endregion
    }
}
