using System.Windows;

namespace POPs_UpdateMiddleEast.Views
{
    /// <summary>
    /// Tells that the upgrade subscription must be renewed; OK closes it
    /// </summary>
    public partial class RenewSubscribe : Window
    {
        public RenewSubscribe()
        {
            InitializeComponent();
        }
    }
}
