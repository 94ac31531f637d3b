/*
 * Signs the user in against the web service in two steps, through WebServiceConnector.
 * Bt_get_code_Click posts the phone number and, on Code 1, shows the code panel.
 * Bt_verify_code_Click then posts the number in the same text box with the typed code and the open
 * movie's ID. On Code 1 it stores the token and number in MainData and closes the host window.
 * Each handler disables its button while its call is pending, and shows any other reply code or
 * any exception in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FFME.WsObject;

namespace FFME
{
    /// <summary>
    /// Sign-in page: asks the service to send a code to the phone number, then verifies that code
    /// and keeps the token for the session.
    /// </summary>
    public partial class PhoneNumberPage : Page
    {
        public PhoneNumberPage()
        {
            InitializeComponent();
            // An implicit Page style does not apply to a derived page type, so it is set here.
            Style = (Style)FindResource(typeof(Page));
        }

        private async void Bt_get_code_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty box is refused. Whitespace or any other text goes on to the service
            // unchecked.
            if (tb_phone_number.Text == "")
            {
                MessageHandler.ShowMessageBox(Application.Current.Resources["verification_phone_number"].ToString(), Application.Current.Resources["verification_authentication"].ToString(), "OK", MessageBoxImage.Warning);
                return;
            }

            // Disabling the button stops a second request while this one is awaited. The finally
            // block enables it again on success, on an error reply and on an exception alike.
            bt_get_code.IsEnabled = false;
            try
            {
                GetCodeResponse responseObj = await WebServiceConnector.getInstance().GetCodeService(new GetCodeRequest { PhoneNumber = tb_phone_number.Text });
                if (responseObj.Code == 1)
                {
                    // The code has been sent; asking again sends a new one.
                    panel_verify_code.Visibility = Visibility.Visible;
                    // A resource reference, not a fixed string, so the caption follows a later
                    // language switch.
                    bt_get_code.SetResourceReference(Button.ContentProperty, "verification_resend_verification_code");
                }
                else
                    MessageHandler.ShowMessageBox(responseObj.Message, Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageHandler.ShowMessageBox(ex.Message + "\r\n" + Application.Current.Resources["error_connection"].ToString(), Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
            }
            finally
            {
                bt_get_code.IsEnabled = true;
            }
        }

        private async void Bt_verify_code_Click(object sender, RoutedEventArgs e)
        {
            if (tb_verify_code.Text == "")
            {
                MessageHandler.ShowMessageBox(Application.Current.Resources["verification_verify_code"].ToString(), Application.Current.Resources["verification_authentication"].ToString(), "OK", MessageBoxImage.Warning);
                return;
            }

            bt_verify_code.IsEnabled = false;
            try
            {
                // The number is read from the text box again here, so a number edited after the
                // code was sent is the one verified. MovieId is null when no movie has been opened
                // yet.
                VerifyCodeResponse responseObj = await WebServiceConnector.getInstance().VerifyCodeService(new VerifyCodeRequest
                {
                    PhoneNumber = tb_phone_number.Text,
                    Code = tb_verify_code.Text,
                    MovieId = MainData.MovieId
                });
                if (responseObj.Code == 1)
                {
                    // MainWindow reads Token after this dialog returns, to ask for the movie name.
                    MainData.Token = responseObj.Token;
                    MainData.User = tb_phone_number.Text;
                    // Closing the host window ends its ShowDialog call in the owner.
                    Window.GetWindow(this).Close();
                }
                else
                    MessageHandler.ShowMessageBox(responseObj.Message, Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // The button stays usable after a failed call, so the same code can be tried
                // again.
                MessageHandler.ShowMessageBox(ex.Message + "\r\n" + Application.Current.Resources["error_connection"].ToString(), Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
            }
            finally
            {
                bt_verify_code.IsEnabled = true;
            }
        }
    }
}
