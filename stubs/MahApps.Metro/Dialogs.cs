// Stands in for MahApps.Metro dialogs: a dialog is laid over the window's content until it is hidden.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls.Dialogs
{
    public class BaseMetroDialog : ContentControl
    {
    }

    public class MetroDialogSettings
    {
        public bool AnimateShow { get; set; }

        public bool AnimateHide { get; set; }
    }

    public static class DialogManager
    {
        /// <summary>
        /// Ignores settings and completes at once without animation; the MahApps task completes
        /// only after the dialog is shown.
        /// </summary>
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            window.Dispatcher.Invoke(() => window.DialogHost.Children.Add(
                new Border { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Child = dialog }));
            return Task.CompletedTask;
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            window.Dispatcher.Invoke(() =>
            {
                var border = dialog.Parent as Border;
                if (border != null && window.DialogHost.Children.Contains(border))
                {
                    border.Child = null;
                    window.DialogHost.Children.Remove(border);
                }
            });
            return Task.CompletedTask;
        }
    }
}
