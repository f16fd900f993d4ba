/*
 * Backs the dialog for choosing a scanning mode. The commands for bust, full body, object scanning
 * and cancel are supplied by the caller, while the item itself holds only labels and three option
 * switches. The switches start with dataset capture and the platform camera off and super mesh on.
 * Each setter raises a notice on every assignment.
 */
using pelvatra.Core.Resources;
using MvvmCross.Core.ViewModels;
using System.Linq.Expressions;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class ScanModeDialogDisplayItem : MvxNotifyPropertyChanged
    {
        bool isCaptureDataset = false;
        bool usePlatformCamera = false;
        bool useSuperMesh = true;

        /// <summary>
        /// The commands are stored as given and cannot be replaced afterwards, because their
        /// setters are private.
        /// </summary>
        public ScanModeDialogDisplayItem(ICommand bustScanningCommand, ICommand fullBodyScanningCommand, ICommand objectScanningCommand, ICommand cancelCommand)
        {
            SelectBustScanningModeCommand = bustScanningCommand;
            SelectFullBodyScanningModeCommand = fullBodyScanningCommand;
            SelectObjectScanningModeCommand = objectScanningCommand;
            CancelChooseScanningModeCommand = cancelCommand;
        }

        public string BustButtonLabel
        {
            get { return Localization.ScanBustMode; }
        }

        public string FullBodyButtonLabel
        {
            get { return Localization.ScanFullBodyMode; }
        }

        public ICommand SelectBustScanningModeCommand { get; private set; }

        public ICommand SelectFullBodyScanningModeCommand { get; private set; }

        public ICommand SelectObjectScanningModeCommand { get; private set; }

        public ICommand CancelChooseScanningModeCommand { get; private set; }

        public bool CaptureDataset
        {
            get { return isCaptureDataset; }
            set
            {
                isCaptureDataset = value;
                this.RaisePropertyChanged(() => CaptureDataset);
            }
        }

        public bool UsePlatformCamera
        {
            get { return usePlatformCamera; }
            set
            {
                usePlatformCamera = value;
                this.RaisePropertyChanged(() => UsePlatformCamera);
            }
        }

        /// <summary>
        /// This property and IsDeveloperMode both return a constant false and raise no notices, so
        /// any binding to them never changes.
        /// </summary>
        public bool IsPlatformCameraSupported
        {
            get
            {
                return false;
            }
        }

        public bool IsDeveloperMode
        {
            get
            {
                return false;
            }
        }

        public bool UseSuperMesh
        {
            get { return useSuperMesh; }
            set
            {
                useSuperMesh = value;
                this.RaisePropertyChanged(() => UseSuperMesh);
            }
        }
    }
}
