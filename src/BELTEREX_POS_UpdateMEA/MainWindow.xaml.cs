/*
 * Drives the updater's main window. When the window loads, it creates a Logic instance, subscribes
 * to its progress, success, error and status events, and runs its check or update processes on
 * background threads. Every Logic handler here moves its work onto the UI dispatcher before it
 * touches controls. The flow has two steps: a first click runs the update check, and once an
 * UpdateFound result arrives, a second click runs the install after the agreement dialog. In
 * auto-update mode, extra handlers run the same sequence without user input and relaunch the POS
 * executable when the update finishes or fails.
 */
using ZENMETOR.Util;
using Microsoft.VisualBasic;
using POPs_UpdateMiddleEast.Classes;
using POPs_UpdateMiddleEast.Views;
using POPsVersionConverterTool;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Path = System.Windows.Shapes.Path;

namespace POPs_UpdateMiddleEast
{
    public partial class MainWindow : Window
    {
        private Logic logic;
        /// <summary>
        /// Set once UpdateFound arrives; it switches updateButton_Click from running the check to
        /// running the install.
        /// </summary>
        private bool updateFound;
        /// <summary>
        /// Created only on server installations; the share button that opens it is collapsed on all
        /// other installations.
        /// </summary>
        private ShareUpdateWindow shareUpdateWindow;
        /// <summary>
        /// Holds the version typed into the input box opened from the icon; it is null when the
        /// typed text is not an integer.
        /// </summary>
        public static int? customVersion;
        /// <summary>
        /// True while an install runs; closeButton_Click asks for confirmation while it is set, and
        /// Logic_Error clears it.
        /// </summary>
        public static bool isRunning;

        public MainWindow()
        {
            InitializeComponent();
            this.MouseDown += Window_MouseDown;

            if (App.IsServer)
            {
                this.shareUpdateWindow = new ShareUpdateWindow();
            }
            else
            {
                this.shareButton.Visibility = Visibility.Collapsed;
            }

            if (clsConfig.appType == clsConfig.AppType.PopsRetailUSA)
            {
                this.txtPOPs.Text = this.txtPOPs.Text.Replace("Restaurant", "Retail");
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is pressed, so
                // the empty catch swallows that case.
                if (e.ChangedButton == MouseButton.Left)
                {
                    DragMove();
                }
            }
            catch { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Handlers are attached before any process thread starts, so no early event is lost.
            logic = new Logic();
            logic.ProgressChanged += Logic_ProgressChanged;
            logic.Success += Logic_Success;
            logic.Error += Logic_Error;
            logic.StatusChanged += Logic_StatusChanged;

            this.lbl_LocalVersion.Text = logic.GetPOPsCurrnetVersionString();

            if (App.AutoUpdate)
            {
                UpdateSilent();
            }
        }

        /// <summary>
        /// Adds a second set of Success and Error handlers on top of those from Window_Loaded, so
        /// both sets run. The earlier handlers update the visuals, and these drive the flow.
        /// Dispatcher.Invoke is synchronous, so the raising thread waits until each handler
        /// finishes.
        /// </summary>
        private void UpdateSilent()
        {
            this.updateButton.Visibility = Visibility.Hidden;
            this.closeButton1.Visibility = Visibility.Hidden;

            logic.Success += (result, data) => Dispatcher.Invoke(new Action(() =>
            {
                if (result == Logic.SuccessHandler.UpdateFound)
                {
                    // The check result chains straight into the install with no agreement dialog.
                    new Thread(logic.Update_Process) { IsBackground = true }.Start();
                    isRunning = true;
                }
                else if (result == Logic.SuccessHandler.UpdateInstalled)
                {
                    Process.Start(PathHelper.GetPOPsExecutablePath());
                    Application.Current.Shutdown();
                }
            }));

            // Any error, including UpdateNotFound, ends the silent run by launching the POS
            // executable and exiting.
            logic.Error += (error, data) => Dispatcher.Invoke(new Action(() =>
            {
                Process.Start(PathHelper.GetPOPsExecutablePath());
                Application.Current.Shutdown();
            }));

            new Thread(logic.CheckForUpdate_Process) { IsBackground = true }.Start();
        }

        private void Logic_StatusChanged(string status)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.statusTextBlock.Text = status;
            }));
        }

        private void Logic_Success(Logic.SuccessHandler result, object data)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (result == Logic.SuccessHandler.UpdateFound)
                    {
                        // Data is a string array: [0] holds the version digits and [1] the
                        // new-features text. Each Insert counts the dots already added, so
                        // "1020304" becomes "1.020304", then "1.0.20304", then "1.0.2.0304".
                        string version = ((string[])data)[0];
                        version = version.Insert(1, ".").Insert(3, ".").Insert(5, ".");
                        whatsNewBorder.Visibility = Visibility.Visible;
                        newUpdateAvalibleBrdr.Visibility = Visibility.Visible;
                        newUpdateText.Text = "Version " + version + " Is Available";
                        checkforupdate_progress.Visibility = Visibility.Hidden;
                        updateButton.Content = "Update Now";
                        txtBlock_newFeatures.Text = ((string[])data)[1];
                        Top = System.Windows.SystemParameters.PrimaryScreenHeight/2 - 357;
                        this.BeginStoryboard(this.Resources["ShowNew"] as Storyboard);

                        // In auto-update mode the button stays hidden, because UpdateSilent starts
                        // the install itself.
                        if (!App.AutoUpdate)
                        {
                            this.updateButton.Visibility = Visibility.Visible;
                        }
                        updateFound = true;
                    }
                    else if (result == Logic.SuccessHandler.CheckForUpdateStart)
                    {
                        checkforupdate_progress.Visibility = Visibility.Visible;

                        this.BeginStoryboard(this.Resources["Storyboard1"] as Storyboard);
                    }
                    else if (result == Logic.SuccessHandler.UpdateStart)
                    {
                        downloadUpdate_progress.Visibility = Visibility.Visible;
                    }
                    else if (result == Logic.SuccessHandler.UpdateInstalled)
                    {
                        downloadUpdate_progress.Visibility = Visibility.Hidden;
                        updateCompleteBorder.Visibility = Visibility.Visible;
                    }
                    else if (result == Logic.SuccessHandler.License)
                    {
                        upgradeSubscriptionExpire.Visibility = Visibility.Visible;
                        lbl_expUpgrade.Text = data.ToString();
                    }
                }));
        }

        private void Logic_Error(Logic.ErrorHandler error, object data)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Every error first resets the running flag, progress bars and button, then shows
                // the case-specific message or dialog.
                isRunning = false;
                updateButton.Visibility = Visibility.Visible;
                downloadUpdate_progress.Visibility = Visibility.Hidden;
                checkforupdate_progress.Visibility = Visibility.Hidden;

                // Having no newer version reuses the completion banner, and clicking that banner
                // relaunches the POS executable.
                if (error == Logic.ErrorHandler.UpdateNotFound)
                {
                    updateButton.Visibility = Visibility.Hidden;
                    updateCompleteBorder.Visibility = Visibility.Visible;
                    txtComplete.Text = "You are using the latest version";
                }
                else if(error == Logic.ErrorHandler.LicenseCannotMakeUpdate)
                {
                    RenewSubscribe r_Dialog = new RenewSubscribe();
                    r_Dialog.ShowDialog();
                }
                else if (error == Logic.ErrorHandler.LicenseNotFound)
                {
                    string posDescription = "Your POPs Restaurant is not licensed or expired";
                    if (clsConfig.appType == clsConfig.AppType.PopsRetailUSA)
                        posDescription = posDescription.Replace("Restaurant", "Retail");

                    MessageBox.Show(posDescription, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    RenewSubscribe r_Dialog = new RenewSubscribe();
                    r_Dialog.ShowDialog();
                }
                else if (error == Logic.ErrorHandler.Unknown)
                {
                    MessageBox.Show("PosGlobal.ini is not found, Please launch POPs to create it", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (error == Logic.ErrorHandler.LicneseCheckUnknownError)
                {
                    MessageBox.Show("Cannot checking license from Web Service\n\rPlease contact with technical support ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    RenewSubscribe r_Dialog = new RenewSubscribe();
                    r_Dialog.ShowDialog();
                }
                else if (error == Logic.ErrorHandler.UnknownError)
                {
                    // UnknownError shows the text passed with it; the generic connection message
                    // appears only when no text is given.
                    if (data != null)
                        MessageBox.Show(data.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    else
                        MessageBox.Show("Unknown Error\n\rCheck your internet connection or maybe the server is under maintenance ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }));
        }

        private void Logic_ProgressChanged(double fileProgress, double updateProgress)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    // prg1 receives the fileProgress value and prg2 the updateProgress value.
                    prg1.Value = fileProgress;
                    prg2.Value = updateProgress;
                }));
        }

        private void updateButton_Click(object sender, RoutedEventArgs e)
        {
            // Both the check and the install start only when no POPsRestaurant process is running.
            if (CheckPOPsProcess())
            {
                ThreadStart method;
                if (updateFound)
                {
                    AgrementWindow agrement = new AgrementWindow();
                    agrement.ShowDialog();
                    // Declining the agreement returns before any thread starts, so the button
                    // stays visible and updateFound stays set.
                    if (agrement.DialogResult != true)
                    {
                        return;
                    }
                    
                    method = logic.Update_Process;
                    isRunning = true;
                }
                else 
                {
                    method = logic.CheckForUpdate_Process;
                }

                // Background threads do not keep the process alive once
                // Application.Current.Shutdown runs.
                new Thread(method) { IsBackground = true }.Start();

                shareButton.Visibility = System.Windows.Visibility.Collapsed;
                // The button stays hidden until Logic_Error shows it again.
                updateButton.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                string posDescription = "Please close POPs Restaurant first";
                if (clsConfig.appType == clsConfig.AppType.PopsRetailUSA)
                    posDescription = posDescription.Replace("Restaurant", "Retail");

                MessageBox.Show(posDescription);
            }
        }

        private bool CheckPOPsProcess()
        {
            // The match is on the exact process name; it returns false as soon as one such process
            // exists.
            if (Process.GetProcesses().Where(r => r.ProcessName == "POPsRestaurant").FirstOrDefault() != null)
                return false;
          
            return true;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            if (isRunning)
            {
                // Answering No leaves both the window and the running update untouched.
                if (MessageBox.Show("The update process is running , Do you want to cancel the operation ? \n Note: this may cause a problem", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    Application.Current.Shutdown();
                }
                return;
            }
            Application.Current.Shutdown();
        }

        private void button1_Copy_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void updateCompleteBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(PathHelper.GetPOPsExecutablePath());
            Application.Current.Shutdown();
        }

        private void shareButton_Click(object sender, RoutedEventArgs e)
        {
            // ShareUpdateWindow cancels its own closing and only hides, so this same instance can
            // be shown again.
            shareUpdateWindow.ShowDialog();
        }

        private void window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void ICON1_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            var input = Interaction.InputBox("Enter version number", "", "");
            // Any text int.TryParse rejects, including an empty or cancelled input, clears the
            // custom version.
            if (!int.TryParse(input, out int version))
            {
                MainWindow.customVersion = null;
                return;
            }
            MainWindow.customVersion = version;
            // D7 pads to seven digits before the dots go in, so 20304 becomes "0020304" and then
            // "0.0.2.0304".
            lbl_LocalVersion.Text = version.ToString("D7").Insert(1, ".").Insert(3, ".").Insert(5, ".");
        }

    }
}
