using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using pelvatra.Core.ViewModels.DisplayItems;

namespace pelvatra.UI.WinDesktop.Controls
{
    /// <summary>
    /// Control of the sample model.
    /// </summary>
    public partial class SampleModelControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SampleModelControl" /> class.
        /// </summary>
        public SampleModelControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Called when the mouse button is released.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button opens the sample model. The event is not marked handled, so it
            // keeps bubbling to parent elements.
            var dataContext = DataContext as SampleDisplayItem;
            if (dataContext != null)
            {
                dataContext.OpenSampleModelCommand.Execute(null);
            }
        }
    }
}
