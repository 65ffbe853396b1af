/*
 * Lists the client stations registered with the app's server and lets an operator push an update
 * to each one. Server events for new registrations and finished updates add or refresh Client rows
 * on the UI thread. The Update button sends a do_update command over the peer connection.
 * UpdateStatus is set to 0 when a client is behind, 1 once the command is sent, 2 when a client is
 * up to date or done, and 3 when sending throws. Closing only hides the window, so the same
 * instance and its collection are reused each time it reopens.
 */
using POPs_UpdateMiddleEast.Classes;
using POPs_UpdateMiddleEast.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace POPs_UpdateMiddleEast.Views
{
    /// <summary>
    /// Interaction logic for ShareUpdateWindow.xaml
    /// </summary>
    public partial class ShareUpdateWindow : Window
    {
        public ObservableCollection<Client> Clients
        {
            get => (ObservableCollection<Client>)this.GetValue(ClientsProperty); set => this.SetValue(ClientsProperty, value);
        }
        public static readonly DependencyProperty ClientsProperty = DependencyProperty.Register("Clients", typeof(ObservableCollection<Client>), typeof(ShareUpdateWindow), new PropertyMetadata(new ObservableCollection<Client>()));

        public ShareUpdateWindow()
        {
            InitializeComponent();
            // The collection registered as the property's default would be shared by every
            // instance, so each window gets its own.
            this.SetValue(ClientsProperty, new ObservableCollection<Client>());

            // When the peer connection is already up, no handlers are attached and Init is not
            // called.
            if (!App.server.IsP2PConnected)
            {
                App.server.ClientRigstered += Server_ClientRigstered;
                App.server.ClientUpdateDone += Server_ClientUpdateDone;
                App.server.Init();
            } 
        }

        /// <summary>
        /// Runs the code directly on the UI thread, or otherwise through the synchronous
        /// Dispatcher.Invoke, so the calling thread waits until it finishes.
        /// </summary>
        private void InvokeInUiThread(Action code)
        {
            if (this.Dispatcher.CheckAccess())
            {
                code.Invoke();
            }
            else
            {
                this.Dispatcher.Invoke(code);
            }
        }

        private void Server_ClientUpdateDone(string clientPOSID)
        {
            InvokeInUiThread(() =>
            {
                // Rows are matched by POS id; an id with no row is ignored.
                var client = Clients.ToList().Where(o => o.ClientUsername == clientPOSID).FirstOrDefault();
                if (client != null)
                {
                    client.LocalVersion = client.LastVersion;
                    client.UpdateStatus = 2;
                }
            });
        }

        private void Server_ClientRigstered(string clientPOSID)
        {
            InvokeInUiThread(() =>
            {
                var localVersion = SharedFolder.GetDBVersion(clientPOSID); // int
                // POSTYPE is parsed with int.Parse, which throws on non-numeric text. Single
                // quotes in the id are doubled so that it stays inside the SQL string literal.
                var lastVersion = SharedFolder.GetLastVersion(localVersion, int.Parse(ZENMETOR.Util.clsDBProcess.DBSelect($"SELECT POSTYPE FROM POS WHERE POS_ID = '{clientPOSID?.Replace("'", "''")}'", true)));

                // A station that registers again replaces its old row, so each POS id appears
                // once.
                if (Clients.Any(p => p.ClientUsername == clientPOSID))
                {
                    Clients.Remove(Clients.First(p => p.ClientUsername == clientPOSID));
                }

                Clients.Add(new Client()
                {
                    ClientUsername = clientPOSID,
                    Name = ZENMETOR.Util.clsDBProcess.DBSelect($"SELECT NAME FROM POS WHERE POS_ID = '{clientPOSID?.Replace("'", "''")}'", true),
                    LocalVersion = localVersion.ToString(),
                    LastVersion = lastVersion.ToString(),
                    UpdateStatus = localVersion < lastVersion ? 0 : 2
                });
            });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure in this check, including an exception, lands in the catch; the
                // explicit throw sends the not-started case to that same branch.
                if (App.server.server.Started && App.server.P2PClient.IsConnected)
                {
                    lblRunning.Text = "Distributor Is Running";
                    prgrs.IsIndeterminate = true;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch
            {
                lblRunning.Text = "Distributor Is Not Running";
                lblRunning.Foreground = new SolidColorBrush(Colors.Red);
                prgrs.IsIndeterminate = false;
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its Client in Tag.
            var client = (sender as Button).Tag as Client;
            try
            {
                // Without a peer connection nothing is sent and the status stays unchanged; only a
                // throwing send sets status 3.
                if (App.server.IsP2PConnected)
                {
                    App.server.P2PClient.SendCommand("do_update", client.ClientUsername, null, false);
                    client.UpdateStatus = 1;
                } 
            }
            catch
            {
                client.UpdateStatus = 3;
            }
            
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }
    }

    /// <summary>
    /// ShareUpdateWindow VM
    /// </summary>
    public class Client : INotifyPropertyChanged
    {
        public string ClientUsername { get; set; }
        public string Name { get; set; }
        public string LastVersion { get; set; }
        /// <summary>
        /// Only LocalVersion and UpdateStatus raise PropertyChanged, so changes to the other
        /// properties after a row is shown do not refresh the bound cells.
        /// </summary>
        public string LocalVersion { get => _localVersion; set { _localVersion = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LocalVersion))); } }
        public int UpdateStatus { get => _updateStatus; set { _updateStatus = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateStatus))); } }

        private string _localVersion;
        private int _updateStatus;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
