using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using FFME.WsObject;
using Microsoft.Win32;

namespace FFME
{
    /// <summary>
    /// Start window: opens a movie, signs in, and opens the poll, language, info and help windows.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // A style keyed by Window does not apply to derived windows by itself.
            Style = (Style)FindResource(typeof(Window));
            Loaded += OnWindowLoaded;
            Closed += OnWindowClosed;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            DBHandler dbHandler = DBHandler.GetInstance();
            // PollPage reads its lists from the databases, so it stays closed when they failed.
            if (dbHandler.db_error_message != null)
            {
                MessageHandler.ShowMessageBox(dbHandler.db_error_message, Application.Current.Resources["main_error"].ToString(), "OK", MessageBoxImage.Error);
                SetFeedbackEnabled(false);
            }
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            DBHandler.GetInstance().Close();
        }

        private void SetFeedbackEnabled(bool enabled)
        {
            bt_send_feedback.IsEnabled = enabled;
            bt_previous_movie_feedback.IsEnabled = enabled;
        }

        private async void Bt_load_video_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            if (dlg.ShowDialog() != true) return;

            string movie_id = FFmpegHandler.GetMovieID(dlg.FileName);
            // A file without an ID is refused and the movie opened before stays.
            if (movie_id == null)
            {
                MessageHandler.ShowMessageBox(Application.Current.Resources["main_not_verified"].ToString(), Application.Current.Resources["main_error"].ToString(), "OK", MessageBoxImage.Warning);
                return;
            }

            MainData.MovieId = movie_id;
            MainData.MovieName = null;
            lb_movie_name.Content = null;
            img_poster.Source = null;
            string poster = FFmpegHandler.GetPoster(dlg.FileName);
            if (poster != null)
            {
                // Loaded at once and past the cache, so the file is not held open and the next
                // poster.png of this folder is read anew.
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                image.UriSource = new Uri(poster);
                image.EndInit();
                img_poster.Source = image;
            }
            SetFeedbackEnabled(DBHandler.GetInstance().db_error_message == null);

            await ShowMovieName();
        }

        /// <summary>
        /// Asks the service for the open movie's name once signed in.
        /// </summary>
        private async Task ShowMovieName()
        {
            if (MainData.Token == null || MainData.MovieId == null) return;
            try
            {
                GetMoviesResponse responseObj = await WebServiceConnector.getInstance().GetMovieService(new GetMoviesRequest { Token = MainData.Token, MovieId = MainData.MovieId });
                if (responseObj.Code == 1)
                {
                    MainData.MovieName = responseObj.MovieName;
                    lb_movie_name.Content = MainData.MovieName;
                }
                else
                    MessageHandler.ShowMessageBox(responseObj.Message, Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageHandler.ShowMessageBox(ex.Message + "\r\n" + Application.Current.Resources["error_connection"].ToString(), Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
            }
        }

        private async void Bt_authentication_Click(object sender, RoutedEventArgs e)
        {
            VerificationForm formObj = new VerificationForm { Owner = this };
            // The form's Closed handler enables this window again.
            IsEnabled = false;
            formObj.ShowDialog();
            await ShowMovieName();
        }

        private void Bt_send_feedback_Click(object sender, RoutedEventArgs e)
        {
            ShowPollPage(false);
        }

        private void Bt_previous_movie_feedback_Click(object sender, RoutedEventArgs e)
        {
            ShowPollPage(true);
        }

        private void ShowPollPage(bool isPreviousFeedback)
        {
            PollPage formObj = new PollPage { Owner = this, isPreviousFeedback = isPreviousFeedback };
            // The poll's Closed handler enables this window again.
            IsEnabled = false;
            formObj.ShowDialog();
            // A sent poll is not sent twice; opening another movie enables the buttons again.
            if (formObj.poll_result_sent) SetFeedbackEnabled(false);
        }

        private void Bt_language_Click(object sender, RoutedEventArgs e)
        {
            new ApplicationSettings { Owner = this }.ShowDialog();
        }

        private void Bt_app_info_Click(object sender, RoutedEventArgs e)
        {
            new ApplicationInfo { Owner = this }.ShowDialog();
        }

        private void Bt_display_help_Click(object sender, RoutedEventArgs e)
        {
            Window helpWindow = new Window
            {
                Owner = this,
                Content = new DisplayHelpPage(),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            helpWindow.SetResourceReference(TitleProperty, "display_help");
            helpWindow.ShowDialog();
        }
    }
}
