/*
 * A WPF user control that plays one media source with a progress slider, play/pause and mute
 * buttons, a poster image shown while playback is at rest, and subtitles read from an embedded
 * resource. A 500 ms dispatcher timer polls the playback position, moves the slider and asks the
 * Subtitles object for the cue due at that time, fading the label in when its text changes.
 * Pressing the slider stops the timer from updating it; releasing seeks to the chosen position. On
 * open, the controls strip and subtitle label are placed over the rendered video, and on end
 * playback rewinds and the poster returns.
 */
using MvvmCross.Platform;
using pelvatra.Core.Resources;
using Localization = pelvatra.Core.Resources.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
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
		#region Dependency properties

		public static DependencyProperty IsPlayingProperty = DependencyProperty.Register(
			"IsPlaying",
			typeof(bool),
			typeof(MediaPlayer),
			new FrameworkPropertyMetadata(false));

		public static DependencyProperty StretchProperty = DependencyProperty.Register(
			"Stretch",
			typeof(Stretch),
			typeof(MediaPlayer),
			new PropertyMetadata(Stretch.Uniform));

		public static DependencyProperty IsProgressBarVisibleProperty = DependencyProperty.Register(
			"IsProgressBarVisible",
			typeof(bool),
			typeof(MediaPlayer),
			new PropertyMetadata(true));

		public static DependencyProperty SourceProperty = DependencyProperty.Register(
			"Source",
			typeof(Uri),
			typeof(MediaPlayer),
			new FrameworkPropertyMetadata(null));

		public static DependencyProperty IsFirstFrameVisibleProperty = DependencyProperty.Register(
			"IsFirstFrameVisible",
			typeof(bool),
			typeof(MediaPlayer),
			new FrameworkPropertyMetadata(true));

		#endregion

		/// <summary>
		/// Set on slider mouse-down and cleared on release; while set, the timer leaves the slider
		/// and subtitles alone so a drag is not overwritten by the current position.
		/// </summary>
		bool isSliderMoving;

		/// <summary>
		/// Started here and again on Loaded, stopped on Unloaded, so polling resumes if the control
		/// is attached again.
		/// </summary>
		DispatcherTimer timer = new DispatcherTimer();

		Subtitles subtitles = new Subtitles();

		/// <summary>
		/// Holds one Opacity animation from 0 to 1 over 500 ms with no fixed target;
		/// Begin(subtitlesLabel) applies it to the label.
		/// </summary>
		Storyboard subtitleFadeInAnimation = new Storyboard();

		/// <summary>
		/// Null means no poster; the IsFirstFrameVisible setter then always stores false.
		/// </summary>
		Uri firstFrameImageUri;

		public MediaPlayer()
		{
			InitializeComponent();

			timer.Interval = TimeSpan.FromMilliseconds(500);
			timer.Tick += timer_Tick;
			timer.Start();
			Unloaded += (o, e) => timer.Stop();

			var animation = new DoubleAnimation()
			{
				From = 0.0,
				To = 1.0,
				Duration = new Duration(TimeSpan.FromMilliseconds(500))
			};
			Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
			subtitleFadeInAnimation.Children.Add(animation);
		}

		public void Play()
		{
			media.Play();
			IsPlaying = true;
			// Hides the poster as soon as playback starts.
			IsFirstFrameVisible = false;
		}

		public void Pause()
		{
			media.Pause();
			IsPlaying = false;
		}

		public void Load(Uri mediaUri, string subtitleFile)
		{
			Source = mediaUri;
			// Parsing errors are caught and logged inside Subtitles.Load, so a bad or missing file
			// does not stop the media from loading.
			subtitles.Load(subtitleFile);
		}

		public void SetFirstFrameImage(Uri imageUri, string title = null, string description = null)
		{
			firstFrameImageUri = imageUri;
			if (imageUri != null)
				try
				{
					var bitmap = new BitmapImage();
					bitmap.BeginInit();
					bitmap.UriSource = imageUri;
					bitmap.EndInit();
					firstFrameImage.Source = bitmap;
					// The poster shows only when playback is stopped at the very start, so setting
					// it mid-playback does not cover the video.
					IsFirstFrameVisible = !IsPlaying && media.Position == TimeSpan.Zero;
				}
				catch (Exception exc)
				{
					Mvx.Error("Exception during set first frame image for video: {0}", exc);
					// Cleared before the next line so the setter's poster check also forces false.
					firstFrameImageUri = null;
					IsFirstFrameVisible = false;
				}
			else
				IsFirstFrameVisible = false;

			firstFrameLabel1.Content = title;
			firstFrameLabel2.Text = description;
        }

		#region Dependency properties accessors

		public TimeSpan Position
		{
			get { return media.Position; }
			set { media.Position = value; }
		}

		public bool IsPlaying
		{
			get { return (bool)GetValue(IsPlayingProperty); }
			set { SetValue(IsPlayingProperty, value); }
		}

		public Stretch Stretch
		{
			get { return (Stretch)GetValue(StretchProperty); }
			set { SetValue(StretchProperty, value); }
		}

		public bool IsProgressBarVisible
		{
			get { return (bool)GetValue(IsProgressBarVisibleProperty); }
			set { SetValue(IsProgressBarVisibleProperty, value); }
		}

		public Uri Source
		{
			get { return (Uri)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public bool IsFirstFrameVisible
		{
			get { return (bool)GetValue(IsFirstFrameVisibleProperty); }
			// The stored value is ANDed with poster presence: assigning true with no poster stores
			// false.
			set { SetValue(IsFirstFrameVisibleProperty, value && firstFrameImageUri != null); }
		}

		#endregion

		#region Events

		public event Action MediaEnded;

		private void timer_Tick(object sender, EventArgs e)
		{
			if (!isSliderMoving)
			{
				var timeInMs = media.Position.TotalMilliseconds;
				slider.Value = timeInMs;

				var subtitleString = subtitles.GetStringForTime(timeInMs);
				// The fade restarts only when new non-blank text differs from what is shown; the
				// same cue on consecutive ticks is not faded again, and a blank result clears the
				// label without animation.
				if (!String.IsNullOrWhiteSpace(subtitleString) && String.Compare(subtitlesLabel.Content as string, subtitleString) != 0)
					subtitleFadeInAnimation.Begin(subtitlesLabel);

				subtitlesLabel.Content = subtitleString;
			}
		}

		private void media_MediaOpened(object sender, RoutedEventArgs e)
		{
			slider.Minimum = 0;
			// The slider works in milliseconds, the same unit timer_Tick writes and the release
			// handler reads back.
			slider.Maximum = media.NaturalDuration.TimeSpan.TotalMilliseconds;
			var mediaHeight = media.NaturalVideoHeight;
			var mediaWidth = media.NaturalVideoWidth;
			if (mediaHeight != 0 && mediaWidth != 0)
				if (Stretch == System.Windows.Media.Stretch.Uniform)
				{
					// Example: a grid of 800x600 and a 1920x1080 video give scaleW ≈ 0.417 and
					// scaleH ≈ 0.556, so scale ≈ 0.417 and the video renders at 800x450 with
					// (600-450)/2 = 75 above it; the strip's top margin becomes 75 + 450 minus its
					// own height, placing it at the video's bottom edge, and the subtitles sit 150
					// higher.
					var scaleW = contentGrid.ActualWidth / mediaWidth;
					var scaleH = contentGrid.ActualHeight / mediaHeight;
					var scale = Math.Min(scaleW, scaleH);

					controlsGrid.Width = mediaWidth * scale;
					controlsGrid.Margin = new Thickness(0,
						((contentGrid.ActualHeight - mediaHeight * scale) / 2) + mediaHeight * scale - controlsGrid.ActualHeight,
						0, 0);

					subtitlesLabel.Margin = new Thickness(0,
						((contentGrid.ActualHeight - mediaHeight * scale) / 2) + mediaHeight * scale - controlsGrid.ActualHeight - 150,
						0, 0);
				}
				else
				{
					// Without Uniform scaling the video is taken to fill the grid, so the strip
					// spans its full width at the bottom and subtitles sit 200 above the bottom.
					controlsGrid.Width = contentGrid.ActualWidth;
					controlsGrid.Margin = new Thickness(0,
						contentGrid.ActualHeight - controlsGrid.ActualHeight,
						0, 0);

					subtitlesLabel.Margin = new Thickness(0,
						contentGrid.ActualHeight - 200,
						0, 0);
                }
		}

		private void media_MediaEnded(object sender, RoutedEventArgs e)
		{
			IsPlaying = false;

			// Rewinding and then pausing leaves the element stopped at the start, matching the
			// condition under which the poster is shown.
			media.Position = new TimeSpan(0, 0, 0);
			media.Pause();

			IsFirstFrameVisible = true;

			if (MediaEnded != null) MediaEnded();
		}

		private void slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Rounds the slider value to whole milliseconds before seeking.
			var time = Convert.ToInt32(slider.Value);
			media.Position = new TimeSpan(0, 0, 0, 0, time);
			isSliderMoving = false;
		}

		private void slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isSliderMoving = true;
		}

		private void PlayButton_Click(object sender, RoutedEventArgs e)
		{
			if (IsPlaying)
				Pause();
			else
				Play();
		}

		private void mediaPlayer_Loaded(object sender, RoutedEventArgs e)
		{
			timer.Start();
			// Play then Pause leaves IsPlaying false; because Play hides the poster, it must be
			// shown again after both calls.
			Play();
			Pause();

			IsFirstFrameVisible = true;
		}

		private void MuteButton_Click(object sender, RoutedEventArgs e)
		{
			media.IsMuted = !media.IsMuted;
        }

		#endregion
	}

	/// <summary>
	/// Class provides access to subtitles from the resource folder
	/// File has to have a .srt extension and has to be added into pelvatra.UI.WinDesktop.Videos folder and embedded
	/// </summary>
	public class Subtitles
	{
		private const string RESOURCE_PATH = "pelvatra.UI.WinDesktop.Videos";

		/// <summary>
		/// Guarded by a lock in both Load and GetStringForTime.
		/// </summary>
		private List<SubtitleRecord> titles = new List<SubtitleRecord>();

		public void Load(string subtitlesResourceFile)
		{
			try
			{
                lock (titles)
                {
                    titles.Clear();

                    // For example, "intro.srt" becomes "pelvatra.UI.WinDesktop.Videos.intro.srt".
                    var resource = string.Format("{0}.{1}", RESOURCE_PATH, subtitlesResourceFile);
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                    using (var reader = new StreamReader(stream))
                    {
                        var text = reader.ReadToEnd();
                        // Blank lines are dropped, so each cue is read as exactly three lines: an
                        // index, a time range and one text line.
                        string[] lines = text.Split(new char[] { '\n', '\r' })
                                                .Where(l => !String.IsNullOrWhiteSpace(l))
                                                .ToArray();
                        for (int i = 0; i < lines.Length; i += 3)
                        {
                            SubtitleRecord record;

                            var times = lines[i + 1].Split(new string[] { "-->" }, StringSplitOptions.RemoveEmptyEntries);
                            // SRT uses a comma before milliseconds; "00:00:01,500" becomes
                            // "00:00:01.500", which TimeSpan.Parse accepts.
                            record.startTime = TimeSpan.Parse(times[0].Replace(',', '.'));
                            record.endTime = TimeSpan.Parse(times[1].Replace(',', '.'));

                            // The text line is used as a key into the Localization resources, not
                            // shown directly.
                            record.label = lines[i + 2];

                            titles.Add(record);
                        }
                    }
                }
			}
			catch (Exception e)
			{
				// Clear ran before parsing, so cues added before a failure stay in the list.
				Mvx.Error("Exception during parsing subtitle file {0}: {1}", subtitlesResourceFile, e);
			}
		}

		public string GetStringForTime(double timeInMs)
		{
            lock (titles)
            {
                // Linear scan where the first matching cue wins; start is inclusive and end
                // exclusive, so a 1000–2500 ms cue matches at 1000 but not at 2500.
                foreach (var title in titles)
                    if (title.startTime.TotalMilliseconds <= timeInMs &&
                        title.endTime.TotalMilliseconds > timeInMs)
                        return Localization.ResourceManager.GetString(title.label, Localization.Culture);
                // With no cue covering the time, the timer sets the label to this empty text.
                return string.Empty;
            }
		}
	}
}
