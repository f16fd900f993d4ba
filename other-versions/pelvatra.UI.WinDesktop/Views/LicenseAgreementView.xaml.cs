/*
 * Shows two license agreements in two rich text boxes, loading each from an RTF file named by the
 * view model. If a file is missing or fails to load, the box shows a large centred message and a
 * clickable link to the license online. The two load methods run once more after each
 * property-changed notification with an empty name, and each keeps a flag so a box that has loaded
 * is never rebuilt. The view model's CloseApp event closes the hosting window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Wpf.Views;
using pelvatra.Core.ViewModels;
using MahApps.Metro.Controls.Dialogs;

namespace pelvatra.UI.WinDesktop.Views
{
    /// <summary>
    /// Interaction logic for LicenseAgreementView.xaml
    /// </summary>
    public partial class LicenseAgreementView : MvxWpfView
    {
        /// <summary>
        /// Hides the base property with a typed cast; the getter throws InvalidCastException if the
        /// base view model is of another type.
        /// </summary>
        public new LicenseAgreementViewModel ViewModel
        {
            get { return (LicenseAgreementViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Set only after the first license file has loaded without error; while false, each call
        /// rebuilds that box.
        /// </summary>
        private bool isPelvaTraLicenseLoaded = false;
        /// <summary>
        /// Same as the flag above, for the second license box.
        /// </summary>
        private bool isRSLicenseLoaded = false;

        public LicenseAgreementView()
        {
            InitializeComponent();

            // The view model is only read once the view is loaded, so subscriptions wait for
            // Loaded; a null view model means no subscriptions at all.
            Loaded += (o, e) =>
            {
                if (ViewModel != null)
                {
                    ViewModel.CloseApp += CloseApplication;

                    ViewModel.PropertyChanged += (o1, e1) =>
                    {
                        // In WPF an empty property name means every property may have changed, so
                        // both boxes are reloaded; boxes already loaded return at once.
                        if (e1.PropertyName == string.Empty)
                        {
                            richtextBoxPelvaTraLic_Loaded(this, null);
                            realSensePelvaTraLic_Loaded(this, null);
                        }
                    };
                }
            };
        }

        /// <summary>
        /// Fills the first box and falls back to the not-found message; called with a null
        /// RoutedEventArgs from the handler above.
        /// </summary>
        private void richtextBoxPelvaTraLic_Loaded(object sender, RoutedEventArgs e)
        {
            if (isPelvaTraLicenseLoaded)
                return;

            // Clearing first keeps a retry from appending to an earlier fallback message.
            richtextBoxPelvaTraLic.Document.Blocks.Clear();

            if (File.Exists(ViewModel.LicenseFile))
            {
                try
                {
                    using (StreamReader streamReader = new StreamReader(ViewModel.LicenseFile))
                    {
                        // The text is re-encoded with the system's default code page so the
                        // RichTextBox can parse it as RTF from a stream.
                        MemoryStream memoryStream = new MemoryStream(Encoding.Default.GetBytes(streamReader.ReadToEnd()));
                        richtextBoxPelvaTraLic.Selection.Load(memoryStream, DataFormats.Rtf);

                        // Move the caret to the start of the document.
                        richtextBoxPelvaTraLic.Selection.Select(richtextBoxPelvaTraLic.Document.ContentStart,
                            richtextBoxPelvaTraLic.Document.ContentStart);
                    }

                    isPelvaTraLicenseLoaded = true;
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the flag stays false, so the fallback below is
                    // shown.
                    Mvx.Error("Exception during loading license agreement file: {0}", ex);
                }
            }
            else
            {
                Mvx.Error("License agreement file doesn't exist: {0}", ViewModel.LicenseFile);
            }

            if (!isPelvaTraLicenseLoaded)
            {
                // Sized from the screen, for example 1080 - 220 = 860 units on a 1080-unit-high
                // primary screen, so the centred message fills the view.
                richtextBoxPelvaTraLic.Height = SystemParameters.PrimaryScreenHeight - 220;
                richtextBoxPelvaTraLic.VerticalContentAlignment = VerticalAlignment.Center;

                Paragraph paragraph = new Paragraph(new Run(ViewModel.LicenseFileNotFoundLabel));
                paragraph.FontSize = 36;
                paragraph.TextAlignment = TextAlignment.Center;

                Hyperlink link = new Hyperlink();
                link.IsEnabled = true;
                link.Inlines.Add(ViewModel.EULAUrl);
                link.NavigateUri = new Uri(ViewModel.EULAUrl);
                paragraph.Inlines.Add(link);

                richtextBoxPelvaTraLic.Document.Blocks.Add(paragraph);
                // Without IsDocumentEnabled the hyperlink inside the RichTextBox would not respond
                // to clicks.
                richtextBoxPelvaTraLic.IsDocumentEnabled = true;
            }
        }

        /// <summary>
        /// Same steps as the first loader, for the second license file, with fixed link text
        /// instead of the URL.
        /// </summary>
        private void realSensePelvaTraLic_Loaded(object sender, RoutedEventArgs e)
        {
            if (isRSLicenseLoaded)
                return;

            realSensePelvaTraLic.Document.Blocks.Clear();

            if (File.Exists(ViewModel.RealSenseLicenseFile))
            {
                try
                {
                    using (StreamReader streamReader = new StreamReader(ViewModel.RealSenseLicenseFile))
                    {
                        MemoryStream memoryStream = new MemoryStream(Encoding.Default.GetBytes(streamReader.ReadToEnd()));
                        realSensePelvaTraLic.Selection.Load(memoryStream, DataFormats.Rtf);

                        // Move the caret to the start of the document.
                        realSensePelvaTraLic.Selection.Select(realSensePelvaTraLic.Document.ContentStart,
                            realSensePelvaTraLic.Document.ContentStart);
                    }

                    isRSLicenseLoaded = true;
                }
                catch (Exception ex)
                {
                    Mvx.Error("Exception during loading RS license agreement file: {0}", ex);
                }
            }
            else
            {
                Mvx.Error("RS License agreement file doesn't exist: {0}", ViewModel.RealSenseLicenseFile);
            }

            if (!isRSLicenseLoaded)
            {
                realSensePelvaTraLic.Height = SystemParameters.PrimaryScreenHeight - 220;
                realSensePelvaTraLic.VerticalContentAlignment = VerticalAlignment.Center;

                Paragraph paragraph = new Paragraph(new Run(ViewModel.LicenseFileNotFoundLabel));
                paragraph.FontSize = 36;
                paragraph.TextAlignment = TextAlignment.Center;

                Hyperlink link = new Hyperlink();
                link.IsEnabled = true;
                link.Inlines.Add("Intel RealSense SDK/License");
                link.NavigateUri = new Uri(ViewModel.RealSenseLicenseUrl);
                paragraph.Inlines.Add(link);

                realSensePelvaTraLic.Document.Blocks.Add(paragraph);
                realSensePelvaTraLic.IsDocumentEnabled = true;
            }
        }

        // Prevents scroll viewer from scrolling parent scroll viewer (falling through)
        void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handler for the view model's CloseApp event; GetWindow returns null when the view is not
        /// hosted in a window, in which case nothing happens.
        /// </summary>
        private void CloseApplication()
        {
            Window window = Window.GetWindow(this);

            if (window != null)
                window.Close();
        }

        /// <summary>
        /// Opens the hyperlink's target with the shell's default handler for that URI.
        /// </summary>
        private void Link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var hyperlink = (Hyperlink)sender;
            Process.Start(hyperlink.NavigateUri.ToString());
        }
    }
}
