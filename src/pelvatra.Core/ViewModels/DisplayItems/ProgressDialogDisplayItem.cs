/*
 * Holds the state of a progress dialog whose texts and button states a caller can change while it
 * is open, and lets that caller await how it ends. Update changes any subset of the bindable
 * properties. The Yes and No commands record a result and signal closeHandle, while Close signals
 * the same handle and raises CloseEvent. WaitForCloseAsync blocks a pool thread until the handle
 * is set and then returns isConfirmed.
 */
using pelvatra.Core.Resources;
using pelvatra.Core.ViewModels.DisplayItems.Interfaces;
using MvvmCross.Core.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class ProgressDialogDisplayItem : MvxNotifyPropertyChanged, IWaitedControl
    {
        private ManualResetEvent closeHandle = new ManualResetEvent(false);
        /// <summary>
        /// Defaults to true, so a dialog ended by Close instead of a button reports confirmed. The
        /// handle is never reset, so after the first signal any further wait returns at once.
        /// </summary>
        private bool isConfirmed = true;

        private string title = string.Empty;
        private string description = string.Empty;
        private string yesButtonLabel = Localization.OK;
        private string noButtonLabel = Localization.No;

        private bool yesButtonEnabled = true;
        /// <summary>
        /// At first only the Yes button is enabled, and it carries the localized OK label.
        /// </summary>
        private bool noButtonEnabled = false;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public string YesButtonLabel
        {
            get { return yesButtonLabel; }
            set
            {
                yesButtonLabel = value;
                RaisePropertyChanged(() => YesButtonLabel);
            }
        }

        public string NoButtonLabel
        {
            get { return noButtonLabel; }
            set
            {
                noButtonLabel = value;
                RaisePropertyChanged(() => NoButtonLabel);
            }
        }

        public bool YesButtonEnabled
        {
            get { return yesButtonEnabled; }
            set
            {
                yesButtonEnabled = value;
                RaisePropertyChanged(() => YesButtonEnabled);
            }
        }

        public bool NoButtonEnabled
        {
            get { return noButtonEnabled; }
            set
            {
                noButtonEnabled = value;
                RaisePropertyChanged(() => NoButtonEnabled);
            }
        }

        public event Action CloseEvent;

        public ICommand YesButtonClickCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      isConfirmed = true;
                      closeHandle.Set();
                  });
            }
        }

        public ICommand NoButtonClickCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      isConfirmed = false;
                      closeHandle.Set();
                  });
            }
        }

        public void Update(string description = null, string title = null, bool? yesButtonEnabled = null, bool? noButtonEnabled = null, string yesButtonLabel = null, string noButtonLabel = null)
        {
            // A null argument keeps the current value, so Update(title: "Saving") changes only the
            // title. Every setter is still called and raises its notice, even for unchanged
            // values.
            Description = description ?? Description;
            Title = title ?? Title;
            YesButtonEnabled = yesButtonEnabled ?? YesButtonEnabled;
            NoButtonEnabled = noButtonEnabled ?? NoButtonEnabled;
            YesButtonLabel = yesButtonLabel ?? YesButtonLabel;
            NoButtonLabel = noButtonLabel ?? NoButtonLabel;
        }

        public void Close()
        {
            closeHandle.Set();
            // The handle is set before the event, so a waiter is released even when nothing is
            // subscribed to CloseEvent.
            if (this.CloseEvent != null)
                this.CloseEvent();
        }

        public Task<bool> WaitForCloseAsync()
        {
            return Task.Run(() =>
            {
                closeHandle.WaitOne();
                return isConfirmed;
            });
        }
    }
}
