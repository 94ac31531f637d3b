/*
 * Collects a screening survey for the current movie and sends it to the web service. On load it
 * fills the country list from the local database and selects a default country. Changing the state
 * or city reloads the next list down through ReadCityList. The sale fields accept digits only, and
 * their total is recomputed when either field loses focus. On submit the form is validated,
 * unsynced logs are synced, and a FeedBackRequest is sent. On success the code logs END, deletes
 * the logs, sets poll_result_sent and closes; closing re-enables the owner window.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using FFME.WsObject;

namespace FFME {
    /// <summary>
    /// Interaction logic for PollPage.xaml
    /// </summary>
    public partial class PollPage: Window {
        /// <summary>
        /// Matches any run of non-digit characters, so IsTextAllowed passes only text made of 0-9:
        /// "12" passes, while "1a" and "-" fail. Empty text has no match and is therefore allowed.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9]+");
        /// <summary>
        /// Captured on load from tb_number_audience, then restored by Poll_TextBox_GotFocus to undo
        /// the red border that validation sets.
        /// </summary>
        private Brush default_textbox_borderbrush;
        /// <summary>
        /// Set on every state selection to whether a city is selected, since the new city list
        /// then clears that selection and raises the city handler. When it is true, that handler
        /// clears the town list instead of loading it, and sets the flag back to false.
        /// </summary>
        bool state_changed = true;
        /// <summary>
        /// Maps country name to currency; filled on load, it supplies the country list, the three
        /// currency labels and the request's UnitCurrency.
        /// </summary>
        Dictionary<string, string> country_currency;
        /// <summary>
        /// Becomes true only after the server accepts the survey, just before Close; it is public
        /// and can still be read after the window closes.
        /// </summary>
        public bool poll_result_sent = false;

        public string movie_id = "";
        /// <summary>
        /// Copied unchanged into the request's IsPreviousFeedback.
        /// </summary>
        public bool isPreviousFeedback = false;
        /// <summary>
        /// Joined with "-" into the request's FileList; its count is shown after the upload dialog
        /// closes.
        /// </summary>
        public List<String> attachments_id = new List<string>();


        public PollPage() {
      InitializeComponent();
      // Applies the application's implicit Window style resource explicitly to this window.
      Style = (Style)FindResource(typeof(Window));
      InitializePollPage();
    }

    private void InitializePollPage() {
      Loaded += OnWindowLoaded;
      Closed += OnWindowClosed;
    }

        private void OnWindowLoaded(object sender, RoutedEventArgs e) {
            // Saved before validation can turn any border red, so that the original brush is the
            // one restored.
            default_textbox_borderbrush = tb_number_audience.BorderBrush;
            poll_movie_name.Content = MainData.MovieName;

            // The sale fields start at "0" so that each LostFocus handler's long.Parse of the
            // other field gets a number.
            tb_total_sale_compulsive.Text = "0";
            tb_total_sale_voluntary.Text = "0";
            tb_total_sale.Text = "0";

            country_currency = DBHandler.GetInstance().ReadCountryAndCurrency();
            combo_country.ItemsSource = country_currency.Keys;
            // Setting this raises Combo_country_SelectionChanged, which reads country_currency, so
            // the dictionary must be assigned first.
            combo_country.SelectedItem = "Iran (Islamic Republic of)";

            combo_state.ItemsSource = DBHandler.GetInstance().ReadCityList("state", "");
        }

        private void OnWindowClosed(object sender, EventArgs e) {
            // Owner must be set by whoever opens this window, otherwise this line throws on close.
            Owner.IsEnabled = true;
            Owner.Focus();
        }

        private async void Bt_submit_survey_Click(object sender, RoutedEventArgs e) {
            String error_list = "";
            // State, city and town are required only for the default country; for other countries
            // those lists are disabled and the request carries "-".
            if(combo_country.SelectedItem.ToString().Equals("Iran (Islamic Republic of)")) { 
                if (combo_state.SelectedItem == null) error_list += "- " + Application.Current.Resources["poll_error_state"]?.ToString() + "\r\n\r\n";
                if (combo_city.SelectedItem == null) error_list += "- " + Application.Current.Resources["poll_error_city"]?.ToString() + "\r\n\r\n";
                if (combo_town_place.SelectedItem == null) error_list += "- " + Application.Current.Resources["poll_error_town_village"]?.ToString() + "\r\n\r\n";
            }
            // Each missing text field adds a localized line and gets a red border, which
            // Poll_TextBox_GotFocus clears when the field is focused.
            if (tb_screening_place.Text == "") { error_list += "- " + Application.Current.Resources["poll_error_screening_place"]?.ToString() + "\r\n\r\n"; tb_screening_place.BorderBrush = Brushes.Red; }
            if (tb_number_audience.Text == "") { error_list += "- " + Application.Current.Resources["poll_error_audience_number"]?.ToString() + "\r\n\r\n"; tb_number_audience.BorderBrush = Brushes.Red; }
            if (tb_screening_description.Text == "") { error_list += "- " + Application.Current.Resources["poll_error_screening_description"]?.ToString(); tb_screening_description.BorderBrush = Brushes.Red; }

            // Any missing field stops the submit after listing every problem in one message box.
            if (!error_list.Equals("")) {
                MessageHandler.ShowMessageBox(error_list, Application.Current.Resources["poll_error"].ToString(), "OK", MessageBoxImage.Warning);
                return;
            }

            // From here the button and wait image are restored on every path: by the early return
            // below, or by the finally block.
            bt_submit_survey.IsEnabled = false;
            img_wait.Visibility = Visibility.Visible;
            String files = "";
            // For example, ids "a" and "b" give "a-b-" with a trailing dash; an empty list gives
            // "".
            foreach (string str in attachments_id) { files += str + "-"; }

            FeedBackRequest requestObj = new FeedBackRequest {
                Token = MainData.Token,
                Description = tb_screening_description.Text,
                Location = tb_screening_place.Text,
                NumberOfContacts = tb_number_audience.Text,
                MovieId = MainData.MovieId,
                country = combo_country.SelectedItem.ToString(),
                State = combo_country.SelectedItem.ToString().Equals("Iran (Islamic Republic of)") ? combo_state.SelectedItem.ToString() : "-",
                City = combo_country.SelectedItem.ToString().Equals("Iran (Islamic Republic of)") ? combo_city.SelectedItem.ToString() : "-",
                Town = combo_country.SelectedItem.ToString().Equals("Iran (Islamic Republic of)") ? combo_town_place.SelectedItem.ToString() : "-",
                TotalTicketPricesEkhtiyari = tb_total_sale_voluntary.Text,
                TotalTicketPricesEjbari = tb_total_sale_compulsive.Text,
                UnitCurrency = country_currency[combo_country.SelectedItem.ToString()],
                TicketType = "Test",
                FileList = files,
                IsPreviousFeedback = isPreviousFeedback
            };

            // Unsynced logs must sync before sending; this return sits outside the try/finally, so
            // it restores the UI itself.
            if (!await DBHandler.GetInstance().SyncUnsyncedLogs()) {
                MessageHandler.ShowMessageBox("Error 110\r\n" + Application.Current.Resources["error_connection"].ToString(), Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
                img_wait.Visibility = Visibility.Hidden;
                bt_submit_survey.IsEnabled = true;
                return;
            }

            try {
                FeedBackResponse responseObj;
                // Each step turns any failure into an Exception carrying its own error code; the
                // outer catch shows that code with the connection text, and the original exception
                // is dropped.
                try {
                    responseObj = await WebServiceConnector.getInstance().FeedBackService(requestObj);

                } catch {
                    throw new Exception("Error 211");
                }
                
                try {
                    img_wait.Visibility = Visibility.Hidden;
                } catch {
                    throw new Exception("Error 212");
                }

                // Code 1 means accepted. Any other code shows the server's Message under "Error
                // 220" and leaves the window open for another try.
                if (responseObj.Code == 1) {
                    try {
                        // The order is: log END, delete logs, set the flag, then close. If either
                        // log call fails, poll_result_sent stays false and the window stays open.
                        await DBHandler.GetInstance().InsertLog("END", "poll=true", 0);
                    } catch {
                        throw new Exception("Error 213");
                    }

                    try {
                        DBHandler.GetInstance().DeleteLogs();
                    } catch {
                        throw new Exception("Error 214");
                    }

                    poll_result_sent = true;
                    MessageHandler.ShowMessageBox(Application.Current.Resources["poll_successful"].ToString(), Application.Current.Resources["main_poll"].ToString(), "OK", MessageBoxImage.Information);
                    Close();
                } else {
                    MessageHandler.ShowMessageBox("Error 220\r\n" + responseObj.Message + "\r\n\r\n" + Application.Current.Resources["poll_send_error"].ToString(), Application.Current.Resources["main_poll"].ToString(), "OK", MessageBoxImage.Error);
                }
            } catch(Exception ex) {
                MessageHandler.ShowMessageBox(ex.Message + "\r\n" +Application.Current.Resources["error_connection"].ToString(), Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
            } finally {
                // This also runs after Close(), so the controls are reset even on a closed window.
                img_wait.Visibility = Visibility.Hidden;
                bt_submit_survey.IsEnabled = true;
            }
        }

        private void Bt_survey_attachment_Click(object sender, RoutedEventArgs e) {
            UploadFile formObj = new UploadFile();
            formObj.Owner = this;
            // ShowDialog blocks until the upload window closes, and only then is attachments_id
            // read; with no attachments the button and label stay unchanged.
            formObj.ShowDialog();

            if (attachments_id.Count > 0) {
                bt_survey_attachment.Content = Application.Current.Resources["poll_add_attachment"].ToString();
                lb_attachment_total.Content = attachments_id.Count.ToString() + " " + Application.Current.Resources["poll_total_attachments"].ToString();
            }
        }

        /// <summary>
        /// Also runs for the initial selection set on load.
        /// </summary>
        private void Combo_country_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (combo_country.SelectedItem.ToString().Equals("Iran (Islamic Republic of)")) {
                combo_state.ItemsSource = DBHandler.GetInstance().ReadCityList("state", "");
                combo_state.IsEnabled = true;
                combo_city.IsEnabled = true;
                combo_town_place.IsEnabled = true;
            } else {
                combo_state.IsEnabled = false;
                // Clearing the state raises Combo_state_SelectionChanged, which returns at once on
                // index -1.
                combo_state.SelectedIndex = -1;
                combo_city.IsEnabled = false;
                combo_city.SelectedIndex = -1;
                combo_town_place.IsEnabled = false;
                combo_town_place.SelectedIndex = -1;
            }
            // Currency labels follow every country change, including to the default country.
            string currency = country_currency[combo_country.SelectedItem.ToString()];
            lb_total_sale_compulsive_currency.Content = currency;
            lb_total_sale_voluntary_currency.Content = currency;
            lb_total_sale_currency.Content = currency;
        }

        private void Combo_state_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Skips the reload when the state selection was cleared, for example by a country
            // change.
            if (combo_state.SelectedIndex == -1) return;

            state_changed = combo_city.SelectedIndex != -1;

            // Single quotes in the state name are doubled so that it fits inside the quoted
            // condition, e.g. O'X becomes 'O''X'.
            combo_city.ItemsSource = DBHandler.GetInstance().ReadCityList("city", "state = '" + combo_state.SelectedItem.ToString().Replace("'", "''") + "'");
        }

        private void Combo_city_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A cleared state leaves nothing to filter towns by.
            if (combo_state.SelectedIndex == -1) return;

            if (state_changed) {
                combo_town_place.ItemsSource = null;
                state_changed = false;
            } else {
                // The town query filters on both the selected state and the selected city, with
                // the same quote doubling.
                combo_town_place.ItemsSource = DBHandler.GetInstance().ReadCityList("town", "place", "state = '" + combo_state.SelectedItem.ToString().Replace("'", "''") + "' AND city = '" + combo_city.SelectedItem.ToString().Replace("'", "''") + "'");
            }
        }


        /// <summary>
        /// Returns true when text contains no non-digit character.
        /// </summary>
        private static bool IsTextAllowed(string text) {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Setting Handled drops the typed text before it reaches the box; the same rule applies to
        /// the three sale fields below.
        /// </summary>
        private void Tb_number_audience_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void Tb_total_sale_compulsive_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void Tb_total_sale_voluntary_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The total field is filtered too, although the LostFocus handlers overwrite it.
        /// </summary>
        private void Tb_total_sale_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void Tb_total_sale_compulsive_LostFocus(object sender, RoutedEventArgs e) {
            if (!long.TryParse(tb_total_sale_compulsive.Text, out _)) tb_total_sale_compulsive.Text = "0";
            // The total is recomputed in long from both fields, e.g. 1500 + 250 gives 1750. A
            // field that is not a number, such as an empty, pasted, spaced or too long one, is
            // reset to "0" first so that long.Parse gets a number.
            tb_total_sale.Text = (long.Parse(tb_total_sale_compulsive.Text) + long.Parse(tb_total_sale_voluntary.Text)).ToString();
        }

        private void Tb_total_sale_voluntary_LostFocus(object sender, RoutedEventArgs e) {
            // Mirrors the compulsive handler with the two fields swapped.
            if (!long.TryParse(tb_total_sale_voluntary.Text, out _)) tb_total_sale_voluntary.Text = "0";
            tb_total_sale.Text = (long.Parse(tb_total_sale_compulsive.Text)+ long.Parse(tb_total_sale_voluntary.Text)).ToString();
        }

        private void Tb_total_sale_compulsive_GotFocus(object sender, RoutedEventArgs e) {
            // Selecting all on focus lets typing replace the initial "0" rather than append to it.
            tb_total_sale_compulsive.SelectAll();
        }

        private void Tb_total_sale_voluntary_GotFocus(object sender, RoutedEventArgs e) {
            tb_total_sale_voluntary.SelectAll();
        }

        private void Poll_TextBox_GotFocus(object sender, RoutedEventArgs e) {
            // A shared handler; the cast means it must be attached only to TextBoxes.
            TextBox tb = (TextBox)sender;
            tb.BorderBrush = default_textbox_borderbrush;
        }
    }
}
