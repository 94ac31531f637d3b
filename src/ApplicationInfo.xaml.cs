/*
 * Shows an about window whose version label, website link and email link are filled from the
 * application's saved settings when it is built. Clicking either link opens its address through
 * the system's default handler. Closing the window hands focus back to its owner.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using FFME.Properties;

namespace FFME
{
    /// <summary>
    /// Interaction logic for ApplicationInfo.xaml
    /// </summary>
    public partial class ApplicationInfo : Window
    {
        public ApplicationInfo()
        {
            InitializeComponent();

            // Applies the shared style keyed by the Window type, which implicit styling would not
            // give this derived window.
            this.Style = (Style)FindResource(typeof(Window));

            InitializeApplicationInfo();
        }

        private void InitializeApplicationInfo()
        {
            Loaded += OnWindowLoaded;

            Closed += OnWindowClosed;

            // Adds a space and the version to the label text already set in markup.
            this.application_info_version.Content += (" " + Settings.Default.Version);
            this.application_info_website_text.Text = Settings.Default.WebsiteURIText;
            // The Uri constructor throws if the stored value is not a valid absolute address.
            this.application_info_website.NavigateUri = new Uri(Settings.Default.WebsiteURI);
            this.application_info_email_text.Text = Settings.Default.ServerEmailText;
            this.application_info_email.NavigateUri = new Uri(Settings.Default.ServerEmail);
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Gives keyboard focus back to the window that opened this one.
            Owner.Focus();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the address to the shell, so a web address opens in the browser and a mailto
            // address opens the mail client.
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
