/*
 * Holds one menu icon button: its icon name, command and visibility, plus a title computed on each
 * read from TitleFunc, which yields an empty string when no function is set.
 */
using MvvmCross.Core.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    /// <summary>
    /// Represents menu icon button
    /// </summary>
    public class MenuButtonDisplayItem : MvxNotifyPropertyChanged
    {
        private bool isVisible = true;

        public string Title
        {
            get { return TitleFunc != null ? TitleFunc() : string.Empty; }
        }

        public ICommand Command { get; set; }

        public string IconName { get; set; }

        /// <summary>
        /// The setter raises a notice on every assignment, even when the value is unchanged.
        /// Assigning a new TitleFunc raises nothing for Title.
        /// </summary>
        public bool IsVisible
        {
            get { return this.isVisible; }
            set
            {
                this.isVisible = value;
                this.RaisePropertyChanged(() => IsVisible);
            }
        }

        public Func<string> TitleFunc { get; set; }
    }
}
