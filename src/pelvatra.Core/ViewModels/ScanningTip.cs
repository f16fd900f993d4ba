/*
 * Bindable tip that pairs a TipsType with display text. Each setter raises PropertyChanged, so
 * bound views refresh on every assignment, even when the value is unchanged.
 */
using System.Linq.Expressions;

using MvvmCross.Core.ViewModels;

namespace pelvatra.Core.ViewModels
{
    public class ScanningTip : MvxNotifyPropertyChanged
    {
        private TipsType tipType;
        public TipsType TipType {
            get { return tipType; }
            set 
            { 
                tipType = value; 
                RaisePropertyChanged(() => TipType); 
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string label = string.Empty;
        public string Label {
            get { return label; }
            set 
            { 
                label = value; 
                RaisePropertyChanged(() => Label); 
            }
        }
    }
}
