/*
 * Groups the ContextMenuControl entries that make up one context menu.
 */
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class ContextMenuDisplayItem : MvxNotifyPropertyChanged
    {
        public List<ContextMenuControl> Controls { get; set; }
    }
}
