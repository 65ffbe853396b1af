using System.Windows;

namespace POPs_UpdateMiddleEast.Views
{
    /// <summary>
    /// The update terms: Agree closes with DialogResult true, Cancel with false
    /// </summary>
    public partial class AgrementWindow : Window
    {
        public AgrementWindow()
        {
            InitializeComponent();
        }

        private void agreeButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
