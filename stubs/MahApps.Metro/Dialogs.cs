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
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            var overlay = window.Content as DialogOverlay;
            if (overlay == null)
            {
                var content = window.Content;
                overlay = new DialogOverlay();
                window.Content = overlay;
                overlay.Children.Add(new ContentPresenter { Content = content });
            }
            overlay.Children.Add(new Border { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Child = dialog });
            return Task.CompletedTask;
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            var overlay = window.Content as DialogOverlay;
            var border = dialog.Parent as Border;
            if (overlay != null && border != null && overlay.Children.Contains(border))
            {
                border.Child = null;
                overlay.Children.Remove(border);
            }
            return Task.CompletedTask;
        }

        private class DialogOverlay : Grid
        {
        }
    }
}
