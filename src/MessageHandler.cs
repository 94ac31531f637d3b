using System.Windows;

namespace FFME
{
    /// <summary>
    /// Shows every message of the program in a WPF message box with a single OK button.
    /// </summary>
    public static class MessageHandler
    {
        public static void ShowMessageBox(string message, string title, string button, MessageBoxImage image)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, image);
        }
    }
}
