/*
 * Keeps at most one side panel active for a view model and mirrors that choice onto the registered
 * panel display items. Subclasses register items with AddSupportedPanel, which also fills the
 * typed panel properties used for binding. ChangeActivePanel toggles a panel; the ActivePanel
 * setter closes the old item, opens the new one, updates IsPanelOpen and raises change notices.
 * Setting IsPanelOpen to false resets ActivePanel to None, so closing from either side keeps the
 * two in step.
 */
using pelvatra.Core.ViewModels.DisplayItems.Panels;
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;

namespace pelvatra.Core.ViewModels.BaseViewModels
{
	public class ViewModelWithPanels : MvxViewModel
	{
		public enum PanelType
		{
			None,
			Profile,
			Settings,
			ModelInfo,
			ModelProperties,
			ShareToFacebook,
			ShareToSketchfab,
			SaveAndShare,
			Export,
			ExportToEmail
		}

		private Dictionary<PanelType, BasePanelDisplayItem> panelItems = new Dictionary<PanelType, BasePanelDisplayItem>();

		private PanelType activePanel = PanelType.None;

		private bool isPanelOpen = false;

		/// <summary>
		/// All ten members have a case, so the default branch is reached only for undefined values
		/// such as (PanelType)42, which returns "42".
		/// </summary>
		public static string PanelTypeToDisplayName(PanelType panelType)
		{
			switch (panelType)
			{
				case PanelType.None: return string.Empty;
				case PanelType.ModelInfo: return Resources.Localization.ModelInfo;
				case PanelType.ModelProperties: return Resources.Localization.Properties;
				case PanelType.ShareToFacebook: return Resources.Localization.ShareToFacebook;
				case PanelType.ShareToSketchfab: return Resources.Localization.ShareToSketchfab;
				case PanelType.SaveAndShare: return Resources.Localization.ShareAndSave;
				case PanelType.Profile: return Resources.Localization.Profile;
				case PanelType.Settings: return Resources.Localization.Settings;
				case PanelType.Export: return Resources.Localization.ExportTitle;
				case PanelType.ExportToEmail: return Resources.Localization.ExportToEmail;
				default: return panelType.ToString();
			}
		}

		/// <summary>
		/// Asking for the already active panel closes it: with Settings active,
		/// ChangeActivePanel(Settings) gives None, while ChangeActivePanel(Profile) switches to
		/// Profile.
		/// </summary>
		public void ChangeActivePanel(PanelType panel)
		{
			ActivePanel = (ActivePanel == panel) ? PanelType.None : panel;
		}

		public PanelType ActivePanel
		{
			get { return activePanel; }
			private set
			{
				if (activePanel != value)
				{
					// SetPanelOpenState ignores unregistered types, None included, so opening from
					// None or closing to None touches only one item.
					SetPanelOpenState(activePanel, isOpen: false);
					SetPanelOpenState(value, isOpen: true);

					// The field is assigned before IsPanelOpen so that, when the new value is
					// None, the IsPanelOpen setter's reset to None finds ActivePanel already None
					// and does not re-enter this setter.
					activePanel = value;
					IsPanelOpen = activePanel != PanelType.None;
					RaisePropertyChanged(() => ActivePanel);
					RaisePropertyChanged(() => PanelTitle);
				}
			}
		}

		public bool IsPanelOpen
		{
			get { return isPanelOpen; }
			protected set
			{
				if (isPanelOpen != value)
				{
					isPanelOpen = value;
					if (!isPanelOpen)
						ActivePanel = PanelType.None;
					RaisePropertyChanged(() => IsPanelOpen);
				}
			}
		}

		public string PanelTitle => PanelTypeToDisplayName(ActivePanel);

		/// <summary>
		/// A new command is built on each read; when no panel is open, running it changes nothing.
		/// </summary>
		public ICommand ClosePanelCommand { get { return new MvxCommand(() => IsPanelOpen = false); } }

		public ProfileDisplayItem ProfilePanel { get; private set; }

		public SettingsDisplayItem SettingsPanel { get; private set; }

		public ModelInfoDisplayItem ModelInfoPanel { get; private set; }

		public ModelPropertiesDisplayItem ModelPropertiesPanel { get; private set; }

		public FacebookDialogDisplayItem FacebookPanel { get; private set; }

		public SketchfabDialogDisplayItem SketchfabPanel { get; private set; }

		public ExportDialogDisplayItem ExportPanel { get; private set; }

		public ShareMenuDisplayItem ShareMenuItem { get; private set; }

		public ExportToEmailDisplayItem ExportToEmailPanel { get; private set; }

		protected void AddSupportedPanel(PanelType panelType, BasePanelDisplayItem panelItem)
		{
			// Dictionary.Add throws on a second registration of the same type; an item whose class
			// doesn't match its type leaves the typed property null, and None gets no typed
			// property.
			panelItems.Add(panelType, panelItem);

			switch (panelType)
			{
				case PanelType.Profile: ProfilePanel = panelItem as ProfileDisplayItem; break;
				case PanelType.Settings: SettingsPanel = panelItem as SettingsDisplayItem; break;
				case PanelType.ModelInfo: ModelInfoPanel = panelItem as ModelInfoDisplayItem; break;
				case PanelType.ModelProperties: ModelPropertiesPanel = panelItem as ModelPropertiesDisplayItem; break;
				case PanelType.ShareToFacebook: FacebookPanel = panelItem as FacebookDialogDisplayItem; break;
				case PanelType.ShareToSketchfab: SketchfabPanel = panelItem as SketchfabDialogDisplayItem; break;
				case PanelType.Export: ExportPanel = panelItem as ExportDialogDisplayItem; break;
				case PanelType.SaveAndShare: ShareMenuItem = panelItem as ShareMenuDisplayItem; break;
				case PanelType.ExportToEmail: ExportToEmailPanel = panelItem as ExportToEmailDisplayItem; break;
			}
		}

		private void SetPanelOpenState(PanelType panelType, bool isOpen)
		{
			if (panelItems.ContainsKey(panelType))
				panelItems[panelType].IsOpen = isOpen;
		}
	}
}
