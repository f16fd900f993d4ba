/*
 * Extends the progress dialog with a model link: the link text, a flag for whether it is ready, a
 * copy button label, and a command that opens the link through the web service.
 */
using pelvatra.Core.Resources;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class SketchfabProgressDialogDisplayItem : ProgressDialogDisplayItem
    {
        private string modelLink = string.Empty;
        private bool isModelLinkAvailable = false;

        public string ModelLink
        {
            get { return modelLink; }
            set
            {
                modelLink = value;
                RaisePropertyChanged(() => ModelLink);
            }
        }

        public bool IsModelLinkAvailable
        {
            get { return isModelLinkAvailable; }
            set
            {
                isModelLinkAvailable = value;
                RaisePropertyChanged(() => IsModelLinkAvailable);
            }
        }

        public string CopyLinkButtonLabel
        {
            get
            {
                return Localization.CopyToClipboard;
            }
        }

        /// <summary>
        /// A second Update overload with its own parameters. A null argument keeps the current
        /// value, a non-null link also marks the link as available, and the Yes label is reset to
        /// OK on every call. Nothing here sets IsModelLinkAvailable back to false.
        /// </summary>
        public void Update(string description = null, string title = null, bool? isButtonEnabled = null, string modelLink = null)
        {
            if (description != null) Description = description;
            if (title != null) Title = title;
            if (isButtonEnabled != null) YesButtonEnabled = isButtonEnabled.Value;
            if (modelLink != null)
            {
                ModelLink = modelLink;
                IsModelLinkAvailable = true;
            }

            YesButtonLabel = Localization.OK;
        }

        public ICommand ModelLinkClickCommand
        {
            get
            {
                return new MvxCommand(
                  () =>
                  {
                      // Any exception from resolving or calling the web service is logged through
                      // Mvx.Error and not rethrown, so a failed open leaves the dialog as it is.
                      try
                      {
                          Mvx.Resolve<Services.Web.IWebService>().OpenWebPage(ModelLink);
                      }
                      catch (Exception e)
                      {
                          Mvx.Error("Exception during openning model in Sketchfab: {0}", e);
                      }
                  });
            }
        }
    }
}
