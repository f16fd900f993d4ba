using System.Linq.Expressions;
using System.Windows.Input;
using pelvatra.Core.Graphics;
using pelvatra.Core.Services.Analytics;
using pelvatra.Core.Services.DataBundles;
using pelvatra.Core.Services.Web;
using pelvatra.Core.Resources;
using pelvatra.Core.ViewModels.BaseViewModels;
using MvvmCross.Core.ViewModels;

namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
    /// <summary>
    /// Item with model properties editing.
    /// </summary>
    public class ModelPropertiesDisplayItem : BasePanelDisplayItem
    {
        #region Fields

        private int bundleId;
        private ModelViewerViewModel viewModel = null;
        private ModelMode initialDisplayMode = ModelMode.Texture;
        private IWebService webService = null;
        private IBundleService bundleService = null;
        private IAnalyticsService analyticsService = null;
        private string modelName = null;
        private string modelDescription = null;
        private string sketchfabLink = null;
        private bool isTextureModeEnabled = false;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelPropertiesDisplayItem"/> class.
        /// </summary>
        public ModelPropertiesDisplayItem(ModelViewerViewModel viewModel, IWebService webService, IBundleService bundleService, IAnalyticsService analyticsService)
        {
            this.viewModel = viewModel;
            this.webService = webService;
            this.bundleService = bundleService;
            this.analyticsService = analyticsService;
            // BundleId is still 0 here, so this takes the fallback branch and copies the name from
            // the view model.
            UpdateFields();
        }

        #endregion

        #region Properties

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
                // Fields are refreshed and the current display mode is captured before the open
                // notification goes out. The user changes the mode live on the view model while
                // the panel is open, so this snapshot is what Cancel restores.
                if (value)
                {
                    UpdateFields();
                    initialDisplayMode = ModelDisplayMode;
                }
                // Closing skips the refresh and leaves the edited values in place until the next
                // open.
                base.IsOpen = value;
            }
        }

        /// <summary>
        /// Gets or sets the id of the edited model.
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
            // Raises no change notification and does not reload fields. A new id takes effect the
            // next time the panel is opened.
            set
            {
                bundleId = value;
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                return ViewModelWithPanels.PanelTypeToDisplayName(ViewModelWithPanels.PanelType.ModelProperties);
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
                RaisePropertyChanged(() => ModelName);
                // Both derived properties read modelName, so bindings must be told they changed
                // whenever the name does.
                RaisePropertyChanged(() => IsSaveButtonEnabled);
                RaisePropertyChanged(() => ModelNameFieldError);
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
        /// Gets or sets the sketchfab link.
        /// </summary>
        /// <value>
        /// The sketchfab link.
        /// </value>
        public string SketchfabLink
        {
            get
            {
                return sketchfabLink;
            }
            set
            {
                sketchfabLink = value;
                RaisePropertyChanged(() => SketchfabLink);
            }
        }

        /// <summary>
        /// Gets or sets the model display mode.
        /// </summary>
        /// <value>
        /// The model display mode.
        /// </value>
        public ModelMode ModelDisplayMode
        {
            get
            {
                // Reads and writes go straight to the view model, so a change is applied at once
                // rather than on Apply.
                return viewModel.ModelDisplayMode;
            }
            set
            {
                viewModel.ModelDisplayMode = value;
                RaisePropertyChanged(() => ModelDisplayMode);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether texture mode is enabled.
        /// </summary>
        /// <value><c>true</c> if texture mode is enabled; otherwise, <c>false</c>.</value>
        public bool IsTextureModeEnabled
        {
            get
            {
                return isTextureModeEnabled;
            }
            set
            {
                isTextureModeEnabled = value;
                RaisePropertyChanged(() => IsTextureModeEnabled);
                // The label text depends on this flag.
                RaisePropertyChanged(() => TextureModeLabel);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the save button is enabled.
        /// </summary>
        /// <value><c>true</c> if is save button enabled; otherwise, <c>false</c>.</value>
        public bool IsSaveButtonEnabled
        {
            get
            {
                // A name that is null, empty or only whitespace counts as missing.
                return !string.IsNullOrWhiteSpace(modelName);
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
                // An empty string means the field has no error.
                return string.IsNullOrWhiteSpace(modelName) ? Localization.ModelNameRequired : string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether it is possible to edit model.
        /// </summary>
        /// <value><c>true</c> if edit model; otherwise, <c>false</c>.</value>
        public bool CanEditModel
        {
            get
            {
                return viewModel.CanEditModel;
            }
        }

        /// <summary>
        /// Gets the model name label.
        /// </summary>
        /// <value>
        /// The model name label.
        /// </value>
        public string ModelNameLabel
        {
            get
            {
                return Localization.ModelInfoName;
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
        /// Gets the view label.
        /// </summary>
        /// <value>
        /// The view label.
        /// </value>
        public string ViewLabel
        {
            get
            {
                return Localization.ViewerView;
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
        /// Gets the apply button label.
        /// </summary>
        /// <value>
        /// The apply button label.
        /// </value>
        public string ApplyButtonLabel
        {
            get
            {
                return Localization.Apply;
            }
        }

        /// <summary>
        /// Gets the edit model information label.
        /// </summary>
        /// <value>
        /// The edit model information label.
        /// </value>
        public string EditModelInfoLabel
        {
            get
            {
                return Localization.EditModelInfo;
            }
        }

        /// <summary>
        /// Gets the sketchfab title.
        /// </summary>
        /// <value>
        /// The sketchfab title.
        /// </value>
        public string SketchfabTitle
        {
            get
            {
                return Localization.SketchfabLink;
            }
        }

        /// <summary>
        /// Gets the open sketchfab link label.
        /// </summary>
        /// <value>
        /// The open sketchfab link label.
        /// </value>
        public string OpenSketchfabLinkLabel
        {
            get
            {
                return Localization.OpenLink;
            }
        }

        /// <summary>
        /// Gets the texture mode label.
        /// </summary>
        /// <value>
        /// The texture mode label.
        /// </value>
        public string TextureModeLabel
        {
            get
            {
                // When texture mode is disabled, the label carries a suffix so the option still
                // shows a reason.
                if (IsTextureModeEnabled)
                {
                    return Localization.ViewerTexture;
                }
                else
                {
                    return Localization.ViewerTexture + " (final model only)";
                }
            }
        }

        /// <summary>
        /// Gets the surface mode label.
        /// </summary>
        /// <value>
        /// The surface mode label.
        /// </value>
        public string SurfaceModeLabel
        {
            get
            {
                return Localization.ViewerSurface;
            }
        }

        /// <summary>
        /// Gets the cancel button command.
        /// </summary>
        /// <value>
        /// The cancel button command.
        /// </value>
        public ICommand CancelButtonCommand
        {
            get
            {
                // Each read of the property builds a new command instance.
                return new MvxCommand(() =>
                {
                    // Reverts any mode change made while the panel was open to the value captured
                    // when it opened.
                    viewModel.ModelDisplayMode = initialDisplayMode;
                    viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);
                });
            }
        }

        /// <summary>
        /// Gets the apply button command.
        /// </summary>
        /// <value>
        /// The apply button command.
        /// </value>
        public ICommand ApplyButtonCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // With an id of 0 or below, nothing is saved or tracked. The panel just closes
                    // and the edited name and description are dropped.
                    if (bundleId > 0)
                    {
                        // The stored bundle is updated by id, using the current property values.
                        bundleService.UpdateNameAndDescription(bundleId, ModelName, ModelDescription, true);
                        analyticsService.TrackEvent(AnalyticsCategory.ModelModifying, "Edit name and description", null);
                    }
                    // Apply does not restore initialDisplayMode, so a mode chosen in the panel is
                    // kept.
                    viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.None);
                });
            }
        }

        /// <summary>
        /// Gets the edit model information command.
        /// </summary>
        /// <value>
        /// The edit model information command.
        /// </value>
        public ICommand EditModelInfoCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    viewModel.ChangeActivePanel(ViewModelWithPanels.PanelType.ModelInfo);
                });
            }
        }

        /// <summary>
        /// Gets the open sketchfab model command.
        /// </summary>
        /// <value>
        /// The open sketchfab model command.
        /// </value>
        public ICommand OpenSketchfabModelCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Does nothing when there is no bundle display item. Opens the bundle's own
                    // link rather than the SketchfabLink property, so editing that property does
                    // not change the target.
                    if (viewModel.BundleDisplayItem != null)
                    {
                        webService.OpenWebPage(viewModel.BundleDisplayItem.Bundle.SketchfabLink);
                    }
                });
            }
        }

        #endregion

        #region Private methods

        private void UpdateFields()
        {
            if (BundleId > 0)
            {
                // If no bundle matches the id, name and description keep whatever values they held
                // before.
                var bundle = bundleService.GetBundle(b => b.Id == BundleId);
                if (bundle != null)
                {
                    ModelName = bundle.Name;
                    ModelDescription = bundle.Description;
                }
            }
            else
            {
                // Without a bundle id, only the name is refreshed and the description is left
                // unchanged.
                ModelName = viewModel.ModelName;
            }

            // Falls back to an empty string rather than null when there is no bundle display item.
            SketchfabLink = viewModel.BundleDisplayItem != null ? viewModel.BundleDisplayItem.Bundle.SketchfabLink : string.Empty;
        }

        #endregion
    }
}
