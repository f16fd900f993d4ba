using System;
using System.Linq.Expressions;
using System.Windows.Input;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Resources;

using MvvmCross.Core.ViewModels;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
    /// <summary>
    /// Item with model metadata editing.
    /// </summary>
    public class ModelInfoDisplayItem : BasePanelDisplayItem
    {
        #region Fields

        private IBundleService bundleService;
        private IAnalyticsService analyticsService;

        /// <summary>
        /// closeAction may be null; both commands check for null before calling it.
        /// </summary>
        private Action closeAction;
        /// <summary>
        /// Starts false and becomes true only when BundleId is assigned; nothing here sets it back
        /// to false.
        /// </summary>
        private bool isEnabled = false;
        private int bundleId;
        private string modelName;
        private string modelDescription;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInfoDisplayItem"/> class.
        /// </summary>
        public ModelInfoDisplayItem(IBundleService bundleService, IAnalyticsService analyticsService, Action closeAction)
        {
            this.bundleService = bundleService;
            this.analyticsService = analyticsService;
            this.closeAction = closeAction;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the model.
        /// </summary>
        /// <value>
        /// The model unique identifier.
        /// </value>
        public int BundleId
        {
            get
            {
                return bundleId;
            }
            set
            {
                // The field must be set before the reload, because UpdateModelNameAndDescription
                // looks the bundle up through BundleId.
                bundleId = value;
                UpdateModelNameAndDescription();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        public string Caption
        {
            get
            {
                return Localization.ModelInfo;
            }
        }

        /// <summary>
        /// Gets the title label.
        /// </summary>
        /// <value>
        /// The title label.
        /// </value>
        public string TitleLabel
        {
            get
            {
                return Localization.ModelInfoName;
            }
        }

        /// <summary>
        /// Gets or sets the name of the model.
        /// </summary>
        /// <value>
        /// The name of the model.
        /// </value>
        public string ModelName
        {
            get
            {
                return modelName;
            }
            set
            {
                modelName = value;
                // IsSaveButtonEnabled and ModelNameFieldError have no setters of their own and are
                // derived from modelName, so they are re-raised here; otherwise bound views keep
                // showing the previous name's state.
                RaisePropertyChanged(() => ModelName);
                RaisePropertyChanged(() => IsSaveButtonEnabled);
                RaisePropertyChanged(() => ModelNameFieldError);
            }
        }

        /// <summary>
        /// Gets the description label.
        /// </summary>
        /// <value>
        /// The description label.
        /// </value>
        public string DescriptionLabel
        {
            get
            {
                return Localization.Description;
            }
        }

        /// <summary>
        /// Gets or sets the model description.
        /// </summary>
        /// <value>
        /// The model description.
        /// </value>
        public string ModelDescription
        {
            get
            {
                return modelDescription;
            }
            set
            {
                modelDescription = value;
                RaisePropertyChanged(() => ModelDescription);
            }
        }

        /// <summary>
        /// Gets <see cref="ModelName"/> validation error of current form field content.
        /// </summary>
        /// <value>
        /// The model name field error.
        /// </value>
        public string ModelNameFieldError
        {
            get
            {
                // Whitespace-only counts as missing: "   " yields ModelNameRequired, while any
                // visible text yields an empty string, meaning no error.
                return string.IsNullOrWhiteSpace(modelName) ? Localization.ModelNameRequired : string.Empty;
            }
        }

        /// <summary>
        /// Gets the is save button enabled.
        /// </summary>
        /// <value>
        /// The is save button enabled.
        /// </value>
        public bool IsSaveButtonEnabled
        {
            get
            {
                // Must stay the same test as ModelNameFieldError so the button and the error
                // message agree.
                return !string.IsNullOrWhiteSpace(modelName);
            }
        }

        /// <summary>
        /// Gets the cancel button label.
        /// </summary>
        /// <value>
        /// The cancel button label.
        /// </value>
        public string CancelButtonLabel
        {
            get
            {
                return Localization.Cancel;
            }
        }

        /// <summary>
        /// Gets the save button label.
        /// </summary>
        /// <value>
        /// The save button label.
        /// </value>
        public string SaveButtonLabel
        {
            get
            {
                return Localization.Save;
            }
        }

        /// <summary>
        /// Gets the save model information command.
        /// </summary>
        /// <value>
        /// The save model information command.
        /// </value>
        public ICommand SaveModelInfoCommand
        {
            get
            {
                // Each read of this property builds a new command instance.
                return new MvxCommand(() =>
                {
                    // While bundleId is still 0 or negative, the command does nothing and the
                    // panel stays open.
                    if (bundleId > 0)
                    {
                        bundleService.UpdateNameAndDescription(bundleId, ModelName, ModelDescription, true);
                        analyticsService.TrackEvent(AnalyticsCategory.ModelModifying, "Edit name and description", null);
                        if (closeAction != null)
                        {
                            closeAction();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Gets the cancel model information command.
        /// </summary>
        /// <value>
        /// The cancel model information command.
        /// </value>
        public ICommand CancelModelInfoCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (closeAction != null)
                    {
                        closeAction();
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the item is open.
        /// </summary>
        /// <value><c>true</c> if open; otherwise, <c>false</c>.</value>
        public override bool IsOpen
        {
            get
            {
                return base.IsOpen;
            }
            set
            {
                // Opening reloads the stored name and description, so edits left by Cancel are
                // dropped. The reload runs before base.IsOpen changes, so the panel already has
                // the loaded values when it opens.
                if (value)
                {
                    UpdateModelNameAndDescription();
                }
                base.IsOpen = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ModelInfoDisplayItem"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        #endregion

        #region Methods

        public void UpdateModelNameAndDescription()
        {
            // If no bundle matches, ModelName and ModelDescription keep whatever values they held
            // before.
            var bundle = bundleService.GetBundle(b => b.Id == BundleId);
            if (bundle != null)
            {
                ModelName = bundle.Name;
                ModelDescription = bundle.Description;
            }
        }

        #endregion
    }
}
