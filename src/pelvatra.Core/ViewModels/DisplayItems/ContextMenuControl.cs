/*
 * Describes one context-menu entry, shown as a button or a label. Its title and visibility are
 * recomputed from optional delegates on every read: no TitleFunc gives an empty title, and no
 * VisibleFunc means visible.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class ContextMenuControl : MvxNotifyPropertyChanged
    {
        public enum ControlType { Button, Label }

        public string Title { get { return TitleFunc != null ? TitleFunc() : string.Empty; } }

        public bool IsVisible { get { return VisibleFunc == null ? true : VisibleFunc(); } }

        public ICommand Command { get; set; }

        public string IconName { get; set; }

        public ControlType Type { get; set; }

        public Func<string> TitleFunc { get; set; }

        public Func<bool> VisibleFunc { get; set; }
    }
}
