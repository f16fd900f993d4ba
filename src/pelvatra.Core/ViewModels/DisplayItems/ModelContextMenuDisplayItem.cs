/*
 * Builds the context menu for one data bundle entry with two buttons, edit model info and delete,
 * and keeps a flag for whether the menu is shown. The edit button reuses the bundle item's own
 * command. The delete button closes the menu, asks the user to confirm, and only then runs the
 * bundle's delete command and records an analytics event. A refresh of all properties is passed on
 * to each menu control, so their titles, read through TitleFunc, are evaluated again.
 */
using pelvatra.Core.Resources;
using pelvatra.UserInteractionPlugin;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.DisplayItems
{
    public class ModelContextMenuDisplayItem : ContextMenuDisplayItem
    {
        private DataBundleDisplayItem bundleDisplayItem;

        private Services.Web.IWebService webService = null;
        private Services.Network.INetworkService networkService = null;
        private Services.Analytics.IAnalyticsService analyticsService = null;
        private Services.Application.IApplicationInfoService appInfoService = null;

        private bool isContextMenuShown = false;

        public ModelContextMenuDisplayItem(DataBundleDisplayItem displayItem,
            Services.Web.IWebService webService,
            Services.Network.INetworkService networkService,
            Services.Analytics.IAnalyticsService analyticsService,
            Services.Application.IApplicationInfoService appInfoService)
        {
            bundleDisplayItem = displayItem;

            this.webService = webService;
            this.networkService = networkService;
            this.analyticsService = analyticsService;
            this.appInfoService = appInfoService;

            // The commands are read here, once: the edit entry keeps whatever EditModelInfoCommand
            // the bundle item returns at construction, and DeleteCommand yields a single
            // MvxCommand that is stored in the control.
            this.Controls = new System.Collections.Generic.List<ContextMenuControl>()
            {
                new ContextMenuControl()
                {
                    TitleFunc = () => Localization.EditModelInfo,
                    IconName = "icon_edit_menu",
                    Command = EditModelsInfoCommand,
                    Type = ContextMenuControl.ControlType.Button,
                },
                new ContextMenuControl()
                {
                    TitleFunc = () => Localization.Delete,
                    IconName = "icon_delete_menu",
                    Command = DeleteCommand,
                    Type = ContextMenuControl.ControlType.Button,
                },
            };
        }

        public override void RaiseAllPropertiesChanged()
        {
            // Controls are refreshed before the base call, so the localized titles produced by
            // TitleFunc are raised again alongside this item's own properties.
            foreach (var control in this.Controls)
                control.RaiseAllPropertiesChanged();

            base.RaiseAllPropertiesChanged();
        }

        public bool IsContextMenuShown
        {
            get { return this.isContextMenuShown; }
            set
            {
                // Returning on an equal value avoids raising a notice when the view sets the flag
                // to its current state.
                if (this.isContextMenuShown == value) return;

                this.isContextMenuShown = value;
                this.RaisePropertyChanged(() => IsContextMenuShown);
            }
        }

        private ICommand EditModelsInfoCommand
        {
            get
            {
                return bundleDisplayItem.EditModelInfoCommand;
            }
        }

        private ICommand DeleteCommand
        {
            get
            {
                return new MvxCommand(
            async () =>
            {
                // The menu is hidden before the confirmation dialog opens. If the user declines,
                // the menu stays hidden and nothing is deleted or logged.
                IsContextMenuShown = false;
                var confirmResult = await Mvx.Resolve<IUserInteraction>()
                    .ConfirmAsync(Localization.DialogDeleteModelMessage, Localization.DialogDeleteModelTitle,
                        Localization.Delete, Localization.NotNow);
                if (confirmResult)
                {
                    bundleDisplayItem.DeleteModelCommand.Execute(null);
                    analyticsService.TrackEvent(Services.Analytics.AnalyticsCategory.ModelModifying, "Delete", "From context menu");
                }
            });
            }
        }

        private bool IsGoToCloudButtonVisible
        {
            get { return bundleDisplayItem.ModelStatus == ModelStatus.HiRes && appInfoService.GetAppType() == Services.Application.ApplicationType.Scanner; }
        }
    }
}
