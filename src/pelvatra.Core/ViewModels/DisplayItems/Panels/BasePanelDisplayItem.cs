using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using MvvmCross.Core.ViewModels;
using pelvatra.Core.ViewModels.DisplayItems.Interfaces;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
    /// <summary>
    /// Base display item for displaying panel in GUI.
    /// </summary>
    public class BasePanelDisplayItem : MvxNotifyPropertyChanged, IWaitedControl
    {
        #region Fields

        /// <summary>
        /// Signaled while the panel is closed, so it starts set to match isOpen being false.
        /// Waiters block only while it is reset.
        /// </summary>
        private readonly ManualResetEvent openEvent = new ManualResetEvent(true);
        protected bool isOpen = false;

        #endregion

        #region Initialization

        public BasePanelDisplayItem()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating if the item is open.
        /// </summary>
        /// <value><c>true</c> if open; otherwise, <c>false</c>.</value>
        public virtual bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                isOpen = value;
                if (isOpen)
                {
                    openEvent.Reset();
                }
                else
                {
                    openEvent.Set();
				}
                RaisePropertyChanged(() => IsOpen);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Waits asynchronously until the panel item is closed.
        /// </summary>
        /// <returns>True if waiting was successful.</returns>
        public Task<bool> WaitForCloseAsync()
        {
            // Blocks a thread-pool thread until IsOpen becomes false. Completes at once if the
            // panel is already closed, and the result is always true.
            return Task.Run(() =>
            {
                openEvent.WaitOne();
                return true;
            });
        }

        #endregion
    }
}
