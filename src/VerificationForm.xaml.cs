/*
 * Window that shows the phone number page in its frame once it has loaded, and hands control back
 * to its owner window when it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FFME
{
    public partial class VerificationForm : Window
    {
        public VerificationForm()
        {
            InitializeComponent();
            Style = (Style)FindResource(typeof(Window));
            InitializeVerificationForm();
        }

        private void InitializeVerificationForm() {
            Loaded += OnWindowLoaded;
            Closed += OnWindowClosed;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            _mainFrame.Navigate(new PhoneNumberPage());
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Owner must be set before this window closes, because it is re-enabled and focused
            // here.
            Owner.IsEnabled = true;
            Owner.Focus();
        }
    }
}
