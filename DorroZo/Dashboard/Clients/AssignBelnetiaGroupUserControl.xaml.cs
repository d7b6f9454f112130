/*
 * Lets the user pick one workstation group and one server group and write both to every selected
 * client's settings row. When the control loads, RefreshData checks that the selected clients
 * share one site and that the first client's site is set and not overridden. It then fetches that
 * site's groups into _backgroundLoadedBelnetiaGroupList and preselects the current groups.
 * UpdateData runs next and either closes the dialog through CancelEventHandler or fills
 * BelnetiaGroupsList with group names. The save button runs SaveData inside a Loader, which looks
 * up each group code by its chosen name in that same fetched list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelraFenFramework.Annotations;
using DorroZo.Api.Models;
using DorroZo.Core;
using DorroZo.Core.Loader;
using DorroZo.Database.Models;
using DorroZo.Services;
using MessageBoxImage = DorroZo.Services.MessageBoxImage;

namespace DorroZo.Dashboard.Clients
{
	/// <summary>
	/// Interaction logic for AssignBelnetiaGroupUserControl.xaml
	/// </summary>
	public partial class AssignBelnetiaGroupUserControl : UserControl , INotifyPropertyChanged
	{
		/// <summary>
		/// RefreshData fills this list, and UpdateData and SaveData read it. Every path in
		/// RefreshData that leaves it null also sets the close flag, so UpdateData never reads it
		/// while it is null.
		/// </summary>
		private IList<BelnetiaGsmGroup> _backgroundLoadedBelnetiaGroupList;
		/// <summary>
		/// Set by RefreshData when the dialog cannot be used. UpdateData then raises
		/// CancelEventHandler with a null sender and null args instead of filling the list.
		/// </summary>
		private bool _closeNoSiteIdOrOverridden;
		private IList<DashboardClientClient> _selectedClients;
		private List<string> _belnetiaGroupsList;
		private string _selectedServerBelnetiaGroup;
		private string _selectedWorkstationBelnetiaGroup;
		
		/// <summary>
		/// Public delegate fields that the host sets. This one is raised after a save, and
		/// CancelEventHandler is raised on cancel or when the dialog closes itself.
		/// </summary>
		public RoutedEventHandler SaveEventHandler;
		public RoutedEventHandler CancelEventHandler;

		/// <summary>
		/// DataContext is set to this control so XAML bindings resolve to the properties below. The
		/// group list starts empty, so the bound list has a source before the control loads.
		/// </summary>
		public AssignBelnetiaGroupUserControl(IList<DashboardClientClient> selectedClients)
		{
			BelnetiaGroupsList = new List<string>();
			DataContext = this;
			SelectedClients = selectedClients;
			_closeNoSiteIdOrOverridden = false;
			InitializeComponent();
		}

		public IList<DashboardClientClient> SelectedClients
		{
			get { return _selectedClients; }
			set
			{
				// List equality here is by reference, so assigning a new list with the same items
				// still raises PropertyChanged.
				if (Equals(value, _selectedClients)) return;
				_selectedClients = value;
				OnPropertyChanged(nameof(SelectedClients));
			}
		}

		public List<string> BelnetiaGroupsList
		{
			get { return _belnetiaGroupsList; }
			set
			{
				if (Equals(value, _belnetiaGroupsList)) return;
				_belnetiaGroupsList = value;
				OnPropertyChanged(nameof(BelnetiaGroupsList));
			}
		}

		public string SelectedServerBelnetiaGroup
		{
			get { return _selectedServerBelnetiaGroup; }
			set
			{
				if (value == _selectedServerBelnetiaGroup) return;
				_selectedServerBelnetiaGroup = value;
				OnPropertyChanged(nameof(SelectedServerBelnetiaGroup));
			}
		}

		public string SelectedWorkstationBelnetiaGroup
		{
			get { return _selectedWorkstationBelnetiaGroup; }
			set
			{
				if (Equals(value, _selectedWorkstationBelnetiaGroup)) return;
				_selectedWorkstationBelnetiaGroup = value;
				OnPropertyChanged(nameof(SelectedWorkstationBelnetiaGroup));
			}
		}

		
		/// <summary>
		/// Read straight from Global on each access, with no change notification.
		/// </summary>
		public string DxThemeName
		{
			get { return Global.Instance.DxTheme; }
		}

		private void SaveData()
		{
			Exception saveError = null;
			foreach (var client in SelectedClients)
			{
				try
				{
					// Each client is handled in its own try block, so a failure on one client is
					// logged and the loop goes on to the rest.
					ClientSettings clientSettings = Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSettings)).SelectOne(client.ClientId, "ClientID");
					clientSettings.WorkstationBelnetiaGroupName = SelectedWorkstationBelnetiaGroup;
					// The code is found by matching the chosen name. If nothing matches, for
					// example when the selection is "", the code is stored as null while the name
					// is stored as given.
					clientSettings.WorkstationBelnetiaGroupCode= _backgroundLoadedBelnetiaGroupList.FirstOrDefault(g => g.GroupName == SelectedWorkstationBelnetiaGroup)?.GroupCode;
					clientSettings.ServerBelnetiaGroupName = SelectedServerBelnetiaGroup;
					clientSettings.ServerBelnetiaGroupCode = _backgroundLoadedBelnetiaGroupList.FirstOrDefault(g => g.GroupName == SelectedServerBelnetiaGroup)?.GroupCode;
					Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSettings)).Insert(clientSettings, true);
				}
				catch (Exception ex)
				{
					Global.Instance.Logger.Error(ex, "Error inserting Workstation and Server info into clients table");
					// Only the last failure is kept for rethrowing; earlier ones appear only in
					// the log.
					saveError = ex;
				}
			}
			// The other clients are saved first; the failure then reaches the loader, which shows it
			// instead of raising SaveEventHandler.
			if (saveError != null) throw saveError;
		}

		private void SaveButton_OnClick(object sender, RoutedEventArgs e)
		{
			var loader = new Loader(Global.Instance.DashboardNavigationUserControl, "Saving Belnetia group data...");
			// SaveEventHandler is raised only after SaveData has finished without an error.
			loader.RunAsync(SaveData, () =>
				{
					SaveEventHandler?.Invoke(sender, e);
				});
		}


		private void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			CancelEventHandler?.Invoke(sender, e);
		}

		private void AssignBelnetiaGroupUserControl_OnLoaded(object sender, RoutedEventArgs e)
		{
			// RefreshData must run before UpdateData, because UpdateData reads the flag and the
			// list that RefreshData sets.
			UiServices.SetBusyState();
			RefreshData();
			UpdateData();
		}

		private void UpdateData()
		{
			if (_closeNoSiteIdOrOverridden)
			{
				CancelEventHandler?.Invoke(null, null);
				return;
			}
			// Only the names are bound. Codes are resolved again from the full list at save time.
			BelnetiaGroupsList = _backgroundLoadedBelnetiaGroupList.Select(g => g.GroupName).ToList(); 
		}

		private void RefreshData()
		{
			try
			{
				// For example, two clients with SiteId 5 and 7 give two distinct values, so the
				// message is shown and the dialog closes.
				if (CheckForDistinctClients())
				{
					var service = new MessageBoxService();
					service.ShowMessage("Cannot assign group to multiple clients with different site assignments.", "Belnetia", MessageBoxType.OK, MessageBoxImage.Alert);
					_closeNoSiteIdOrOverridden = true;
					return;
				}
				// The site is taken from the database row whose name matches the first selected
				// client. GetClients returns an empty list on error, which leaves client null, so
				// the no-site message appears.
				var client = GetClients().FirstOrDefault(c => c.ClientName == SelectedClients[0].ClientName);

				if (string.IsNullOrEmpty(client?.SiteName))
				{
					var service = new MessageBoxService();
					service.ShowMessage("Cannot assign group to client with no site configured.", "Belnetia", MessageBoxType.OK, MessageBoxImage.Alert);
					_closeNoSiteIdOrOverridden = true;
					return;

				}
				if (client.SiteName == "Site Overridden")
				{
					var service = new MessageBoxService();
					service.ShowMessage("Cannot assign group to client with manually set keycode.", "Belnetia", MessageBoxType.OK, MessageBoxImage.Alert);
					_closeNoSiteIdOrOverridden = true;
					return;
				}

				// Groups named "Deactivated Endpoints" are left out so they cannot be chosen.
				_backgroundLoadedBelnetiaGroupList = Global.Instance.BelnetiaService.GetBelnetiaGroups(client.SiteId).Where(g => g.GroupName != "Deactivated Endpoints").ToList();

				// Groups are preselected only when every selected client has the same workstation
				// group name; server group names are not compared. Names "A","A" count as 1 and
				// use the first client's groups, while "A","B" count as 2 and clear both
				// selections.
				if (SelectedClients.Select(l => l.WorkstationBelnetiaGroupName).Distinct().Count() < 2)
				{
					// When the first client has no workstation group, its server group is not
					// preselected either.
					if (!string.IsNullOrEmpty(SelectedClients[0].WorkstationBelnetiaGroupName))
					{
						var workstationBelnetiaGroup = _backgroundLoadedBelnetiaGroupList.FirstOrDefault(g => g.GroupName == SelectedClients[0].WorkstationBelnetiaGroupName);
						// If a stored name is not in the fetched list, the selection is left as it
						// was.
						if (workstationBelnetiaGroup != null) SelectedWorkstationBelnetiaGroup = workstationBelnetiaGroup.GroupName;

						var serverBelnetiaGroup = _backgroundLoadedBelnetiaGroupList.FirstOrDefault(g => g.GroupName == SelectedClients[0].ServerBelnetiaGroupName);
						if (serverBelnetiaGroup != null) SelectedServerBelnetiaGroup = serverBelnetiaGroup.GroupName;
					}
					else
					{
						SelectedWorkstationBelnetiaGroup = "";
						SelectedServerBelnetiaGroup = "";
					}
				}
				else
				{
					SelectedWorkstationBelnetiaGroup = "";
					SelectedServerBelnetiaGroup = "";
				}
			}
			catch (Exception ex)
			{
				
				Global.Instance.Logger.Error(ex, "Error refreshing data");
				// Without the group list the dialog cannot be used, so it is closed.
				if (_backgroundLoadedBelnetiaGroupList == null) _closeNoSiteIdOrOverridden = true;
			}
		}

		private bool CheckForDistinctClients()
		{
			// An empty selection gives a count of 0 and returns false. SelectedClients[0] then
			// throws inside RefreshData, which is caught, and the dialog closes.
			return SelectedClients.Select(l => l.SiteId).Distinct().Count() >= 2;
		}

		private IList<DashboardClientClient> GetClients()
		{
			var clientList = new List<DashboardClientClient>();
			try
			{
				// Loads every client row and casts each one. On any error the empty list created
				// above is returned.
				clientList = Global.Instance.AutomateDatabaseContext.Table(typeof(DashboardClientClient)).SelectAll().Cast<DashboardClientClient>().ToList();
			}
			catch (Exception e)
			{
				Global.Instance.Logger.Error(e);
			}
			return clientList;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
