/*
 * Shows a settings window with one button per language. Each button passes a language code to
 * LocalizationHandler.SetLanguage and then closes the window. When the window closes, focus goes
 * back to its owner. Hyperlinks open their addresses through the system's default handler.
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
    /// Interaction logic for ApplicationSettings.xaml
    /// </summary>
    public partial class ApplicationSettings : Window
    {
        public ApplicationSettings()
        {
            InitializeComponent();

            // Applies the shared style keyed by the Window type, which implicit styling would not
            // give this derived window.
            this.Style = (Style)FindResource(typeof(Window));

            InitializeApplicationSettings();
        }

        private void InitializeApplicationSettings()
        {
            // Handlers are attached here so that the constructor's only setup step stays after
            // InitializeComponent.
            Loaded += OnWindowLoaded;

            Closed += OnWindowClosed;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Gives keyboard focus back to the window that opened this one once a language is
            // chosen or the window is dismissed.
            Owner.Focus();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the address to the shell, which picks the program that opens it.
            Process.Start(e.Uri.AbsoluteUri);
        }

        private void Btn_settings_lang_persian_Click(object sender, RoutedEventArgs e)
        {
            // Each language button follows the same order: the code is applied first, then the
            // window closes.
            LocalizationHandler.SetLanguage("fa");

            // GetWindow resolves to this window, so closing it raises Closed and returns focus to
            // the owner.
            Window.GetWindow(this).Close();
        }

        private void Btn_settings_lang_arabic_Click(object sender, RoutedEventArgs e)
        {
            LocalizationHandler.SetLanguage("ar");

            Window.GetWindow(this).Close();
        }

        private void Btn_settings_lang_english_Click(object sender, RoutedEventArgs e)
        {
            LocalizationHandler.SetLanguage("en");

            Window.GetWindow(this).Close();
        }

        private void Btn_settings_lang_spanish_Click(object sender, RoutedEventArgs e)
        {
            LocalizationHandler.SetLanguage("spa");

            Window.GetWindow(this).Close();
        }
    }
}
