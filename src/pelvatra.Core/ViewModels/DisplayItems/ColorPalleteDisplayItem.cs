/*
 * Holds a color palette dialog's state. The selected color starts from the last color applied by
 * any instance. Applying stores it back as shared static state, raises ColorSelectedEvent with the
 * color, then raises CloseEvent.
 */
using System;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;
using pelvatra.Core.Resources;
using MvvmCross.Plugins.Messenger;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class ColorPalleteDisplayItem : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// unchecked is needed because the hex literal exceeds int.MaxValue and must wrap to a
        /// negative int.
        /// </summary>
        private static int lastSelectedColor = unchecked((int)0xff554838);

        public ColorPalleteDisplayItem() {
            SelectedColor = lastSelectedColor;
        }

        public event Action<int> ColorSelectedEvent = null;
        public event Action CloseEvent = null;

        public string ApplyButtonLabel { get { return Localization.Apply; } }

        public int SelectedColor { get; set; }

        public ICommand ApplyButtonCommand { get {
            return new MvxCommand(() => {
                lastSelectedColor = SelectedColor;
                if(ColorSelectedEvent != null)  ColorSelectedEvent(SelectedColor);
                if (CloseEvent != null)  CloseEvent();
            });
        }}
    }
}
