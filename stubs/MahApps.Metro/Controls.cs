// Stands in for MahApps.Metro: MetroWindow, Flyout and ProgressRing as plain WPF controls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]

namespace MahApps.Metro.Controls
{
    // The window's content stays in place; dialogs are laid over it in the template's "PART_Dialogs" grid.
    public class MetroWindow : Window
    {
        /// <summary>
        /// The template holds only the content and the dialog grid; MahApps' MetroWindow template
        /// also draws its own title bar and window commands.
        /// </summary>
        public MetroWindow()
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            root.AppendChild(new FrameworkElementFactory(typeof(Grid), "PART_Dialogs"));
            var decorator = new FrameworkElementFactory(typeof(AdornerDecorator));
            decorator.AppendChild(root);
            Template = new ControlTemplate(typeof(MetroWindow)) { VisualTree = decorator };
        }

        internal Grid DialogHost
        {
            get { ApplyTemplate(); return (Grid)Template.FindName("PART_Dialogs", this); }
        }
    }

    public class Flyout : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly RoutedEvent IsOpenChangedEvent = EventManager.RegisterRoutedEvent("IsOpenChanged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Flyout));

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public event RoutedEventHandler IsOpenChanged
        {
            add { AddHandler(IsOpenChangedEvent, value); }
            remove { RemoveHandler(IsOpenChangedEvent, value); }
        }

        /// <summary>
        /// Opening and closing only switch Visibility at once, where MahApps animates the flyout in
        /// and out.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            flyout.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            flyout.RaiseEvent(new RoutedEventArgs(IsOpenChangedEvent, flyout));
        }
    }

    public class ProgressRing : Control
    {
        public ProgressRing()
        {
            Width = 40;
            Height = 40;
        }

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsActiveChanged));

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressRing)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Draws one still circle; the MahApps ring is an animated template, not drawn in OnRender.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var radius = Math.Max(0, Math.Min(ActualWidth, ActualHeight) / 2 - 3);
            drawingContext.DrawEllipse(null, new Pen(Foreground ?? Brushes.Gray, 4), new Point(ActualWidth / 2, ActualHeight / 2), radius, radius);
        }
    }
}
