/*
 * Wraps one sample model for the gallery. Its status text is always the localized high-resolution
 * label, and its command hands SampleModel back to the owning GalleryViewModel to open.
 */
using pelvatra.Core.Graphics;
using pelvatra.Core.Resources;
using pelvatra.Core.Services.Samples;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class SampleDisplayItem : MvxNotifyPropertyChanged
    {
        private GalleryViewModel viewModel;

        public SampleDisplayItem(GalleryViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public Sample SampleModel { get; set; }

        public string StatusLabel
        {
            get
            {
                return Localization.BundleHiRes;
            }
        }

        public ICommand OpenSampleModelCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      // SampleModel is read when the command runs, not when it is built, so a
                      // value assigned after the command was fetched is still used.
                      viewModel.OpenSampleModel(SampleModel);
                  });
            }
        }
    }
}
