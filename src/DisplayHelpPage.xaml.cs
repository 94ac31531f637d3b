/*
 * Sets up a help page that takes the application's implicit Page style and closes its hosting
 * window when its back button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace FFME
{
    public partial class DisplayHelpPage : Page
    {
        public DisplayHelpPage()
        {
            InitializeComponent();
            Style = (System.Windows.Style)FindResource(typeof(Page));
        }

        private void Bt_display_back_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window that hosts this page.
            Window.GetWindow(this).Close();
        }
    }
}
