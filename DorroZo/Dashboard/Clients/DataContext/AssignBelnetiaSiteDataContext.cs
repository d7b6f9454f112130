using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DorroZo.Api.Models;
using DorroZo.Core;
using DorroZo.Database.Models;

namespace DorroZo.Dashboard.Clients.DataContext
{
    /// <summary>
    /// View model of the assign-site dialog: lists the stored sites and assigns the chosen one, or
    /// a keycode typed by hand, to each selected client, flagging the client for a sync.
    /// </summary>
    public class AssignBelnetiaSiteDataContext : INotifyPropertyChanged
    {
        private BelnetiaGsmSite _selectedSite;

        public AssignBelnetiaSiteDataContext()
        {
            SaveCommand = new DelegateCommand(Save);
            CancelCommand = new DelegateCommand(() => CloseDialogAction?.Invoke());
        }

        public IList<DashboardClientClient> SelectedClients { get; set; }
        public Action CloseDialogAction { get; set; }
        public Action SaveDialogAction { get; set; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        public string ManualKeycode { get; set; }

        public IList<BelnetiaGsmSite> Sites =>
            Global.Instance.AutomateDatabaseContext?.Table(typeof(BelnetiaGsmSite)).SelectAll().Cast<BelnetiaGsmSite>()
                .Where(s => !s.Deactivated).OrderBy(s => s.SiteName).ToList() ?? new List<BelnetiaGsmSite>();

        public BelnetiaGsmSite SelectedSite
        {
            get => _selectedSite;
            set
            {
                _selectedSite = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSite)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Save()
        {
            var manual = !string.IsNullOrWhiteSpace(ManualKeycode);
            if (!manual && SelectedSite == null) return;
            foreach (var client in SelectedClients ?? new List<DashboardClientClient>())
            {
                var table = Global.Instance.AutomateDatabaseContext.Table(typeof(ClientSettings));
                ClientSettings settings = table.SelectOne(client.ClientId, "ClientID") ?? new ClientSettings { ClientID = client.ClientId };
                settings.SiteId = manual ? null : SelectedSite.SiteId;
                settings.SiteKeycode = manual ? ManualKeycode.Trim() : SelectedSite.KeyCode;
                settings.SyncNow = true;
                table.Insert(settings, true);
            }
            SaveDialogAction?.Invoke();
        }

        private class DelegateCommand : ICommand
        {
            private readonly Action _execute;

            public DelegateCommand(Action execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => _execute();
        }
    }
}
