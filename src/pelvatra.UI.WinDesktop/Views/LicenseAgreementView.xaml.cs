/*
 * Code-behind that shows a license agreement as RTF in a RichTextBox, read from the file the view
 * model names. If loading fails, it shows a message and a link instead. Loading runs when the box
 * loads, and again whenever the view model raises PropertyChanged with an empty property name. A
 * flag keeps a successful load from being repeated. Hyperlink clicks are passed to the system's
 * default handler.
 */
using pelvatra.Core.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Wpf.Views;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace pelvatra.UI.WinDesktop.Views {
    public partial class LicenseAgreementView : MvxWpfView {
        /// <summary>
        /// Set only after the RTF loads without an exception; once true, later load calls return at
        /// once.
        /// </summary>
        private bool isPelvaTraLicenseLoaded = false;
        private bool isRSLicenseLoaded = false;

        public new LicenseAgreementViewModel ViewModel {
            get { return (LicenseAgreementViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        public LicenseAgreementView () {
            InitializeComponent ();
            Loaded += (o, e) => {
                if (ViewModel != null) {
                    ViewModel.PropertyChanged += (o1, e1) => {
                        // An empty property name conventionally means all properties changed. In
                        // that case the loader reruns with the current view model values; null
                        // event args are passed because the loader does not read them.
                        if (e1.PropertyName == string.Empty) {
                            richtextBoxPelvaTraLic_Loaded (this, null);
                        }
                    };
                }
            };
        }

        private void richtextBoxPelvaTraLic_Loaded (object sender, RoutedEventArgs e) {
            if (isPelvaTraLicenseLoaded) {
                return;
            }

            // Cleared first so repeated failed attempts do not stack fallback paragraphs.
            richtextBoxPelvaTraLic.Document.Blocks.Clear ();
            if (File.Exists (ViewModel.LicenseFile)) {
                try {
                    // Reads the file as text and turns it back into bytes with Encoding.Default,
                    // because Selection.Load needs a stream. Loading into the empty selection
                    // fills the document, and the next line moves the caret back to the start.
                    using (var sr = new StreamReader (ViewModel.LicenseFile))
                    using (var stream = new MemoryStream (Encoding.Default.GetBytes (sr.ReadToEnd ()))) {
                        richtextBoxPelvaTraLic.Selection.Load (stream, System.Windows.DataFormats.Rtf);
                        richtextBoxPelvaTraLic.Selection.Select (richtextBoxPelvaTraLic.Document.ContentStart, richtextBoxPelvaTraLic.Document.ContentStart);
                    }

                    isPelvaTraLicenseLoaded = true;
                }
                catch (Exception ex) {
                    // The flag stays false here, so the fallback below is shown.
                    Mvx.Error ("Exception during loading license agreement file: {0}", ex);
                }
            }
            else {
                Mvx.Error ("License agreement file doesn't exist: {0}", ViewModel.LicenseFile);
            }

            if (!isPelvaTraLicenseLoaded) {
                // Show information that the license could not be loaded and show only a link to EULA
                richtextBoxPelvaTraLic.Height = SystemParameters.PrimaryScreenHeight - 220; // subtract other items' vertical size
                richtextBoxPelvaTraLic.VerticalContentAlignment = VerticalAlignment.Center;

                Paragraph paragraph = new Paragraph (new Run (ViewModel.LicenseFileNotFoundLabel));
                paragraph.FontSize = 36;
                paragraph.TextAlignment = TextAlignment.Center;

                var hyperlink = new Hyperlink ();
                hyperlink.IsEnabled = true;
                hyperlink.Inlines.Add (ViewModel.EULAUrl);
                hyperlink.NavigateUri = new Uri (ViewModel.EULAUrl);

                paragraph.Inlines.Add (hyperlink);
                richtextBoxPelvaTraLic.Document.Blocks.Add (paragraph);
                // Without IsDocumentEnabled, a hyperlink inside a RichTextBox cannot be clicked.
                richtextBoxPelvaTraLic.IsDocumentEnabled = true;
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback (object sender, ManipulationBoundaryFeedbackEventArgs e) {
            // Marking the feedback as handled stops WPF from shifting the whole window when touch
            // panning runs past the scroll bounds.
            e.Handled = true;
        }

        private void Link_RequestNavigate (object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            // Assumes the sender is a Hyperlink and opens its NavigateUri with the default
            // handler.
            Process.Start (((Hyperlink)sender).NavigateUri.ToString ());
        }
    }
}
