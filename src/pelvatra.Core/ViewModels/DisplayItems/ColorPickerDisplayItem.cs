/*
 * Items that set the model viewer's hair color. A fixed-color item applies its code directly and
 * logs its RGB components to analytics. The palette variant opens a ColorPalleteDisplayItem
 * dialog, applies whatever color that dialog reports, and logs it as a custom color.
 */
using MvvmCross.Core.ViewModels;
using System.Windows.Input;
using pelvatra.Core.Services.Analytics;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class ColorPickerDisplayItem : MvxNotifyPropertyChanged
    {
        protected ModelViewerViewModel viewerViewModel = null;

        protected IAnalyticsService analyticsService = null;

        public ColorPickerDisplayItem(int colorCode, ModelViewerViewModel viewModel, IAnalyticsService analyticsService)
        {
            ColorCode = colorCode;
            viewerViewModel = viewModel;
            this.analyticsService = analyticsService;
        }

        public virtual ICommand SelectColorCommand { get {
            return new MvxCommand(() => {
                viewerViewModel.ChangeHairColor(ColorCode);
                analyticsService.TrackEvent(AnalyticsCategory.ViewerInteraction, "Hairs color", ColorCodeToString());
            });
        }}

        public int ColorCode { get; private set; }

        protected string ColorCodeToString()
        {
            // Each shift plus byte cast keeps eight bits, and the top byte is dropped, so
            // 0xff554838 gives "RGB:85,72,56".
            return string.Format("RGB:{0},{1},{2}", (byte)(ColorCode>>16), (byte)(ColorCode>>8), (byte)ColorCode);
        }
    }

    public class ColorPickerFromPalleteDisplayItem : ColorPickerDisplayItem
    {
        /// <summary>
        /// The base color code of 0 is never applied, because the overridden command takes its
        /// color from the dialog instead.
        /// </summary>
        public ColorPickerFromPalleteDisplayItem(ModelViewerViewModel viewModel, IAnalyticsService analyticsService) : base(0, viewModel, analyticsService)
        {
        }

        public override ICommand SelectColorCommand { get {
            return new MvxCommand(() => {
                // A fresh palette item is built on every execution, so handlers never pile up, and
                // it opens on the last applied color.
                ColorPalleteDisplayItem palleteDisplayItem = new ColorPalleteDisplayItem();
                palleteDisplayItem.ColorSelectedEvent += (c) =>
                {
                    viewerViewModel.ChangeHairColor(c);
                    analyticsService.TrackEvent(AnalyticsCategory.ViewerInteraction, "Hairs color", "Custom color");
                };

                viewerViewModel.InvokeShowDialog(ModelViewerViewModel.DialogType.ColorPalleteDialog, palleteDisplayItem);
            });
            }
        }
    }
}
