using FFME.WsObject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Threading;
using System.Net.Http.Headers;
using System.IO;
using System.Net.Http;
using System.Web;
using Application = System.Windows.Application;
using Path = System.IO.Path;

namespace FFME
{
    /// <summary>
    /// Interaction logic for UploadFile.xaml
    /// </summary>
    public partial class UploadFile : Window
    {
        /// <summary>
        /// Maps the service's negative result codes to localized messages. It is built when the
        /// window is constructed, so every key must already be in the application resources. A code
        /// missing from this map makes the indexer throw KeyNotFoundException when an error is
        /// shown.
        /// </summary>
        private readonly Dictionary<int, string> response_messages = new Dictionary<int, string>{
            {-1, Application.Current.Resources["service_unknown"].ToString()},
            {-2, Application.Current.Resources["service_argument"].ToString()},
            {-3, Application.Current.Resources["service_user_not_found"].ToString()},
            {-4, Application.Current.Resources["service_phone_not_exist"].ToString()},
            {-5, Application.Current.Resources["service_projector_code_invalid"].ToString()},
            {-6, Application.Current.Resources["service_movie_not_found"].ToString()},
            {-7, Application.Current.Resources["service_play_count_expire"].ToString()},
            {-8, Application.Current.Resources["service_timeout"].ToString()},
            {-9, Application.Current.Resources["service_access"].ToString()},
            {-10, Application.Current.Resources["service_permission"].ToString()},
            {-11, Application.Current.Resources["service_user_not_active"].ToString()},
            {-12, Application.Current.Resources["service_file_upload_token_header_failed"].ToString()},
            {-13, Application.Current.Resources["service_file_upload_token_unauhthorize"].ToString()},
            {-14, Application.Current.Resources["service_file_upload_error"].ToString()},
            {-15, Application.Current.Resources["service_user_login_suggest_access"].ToString()},
            {-16, Application.Current.Resources["service_file_upload_one_use_token_failed"].ToString()},
            {-17, Application.Current.Resources["service_file_upload_max_size_exceed"].ToString()}
        };
        private List<string> forbidden_file_extensions = new List<string> { ".app", ".asp", ".bat", ".cmd", ".com", ".csh", ".exe", ".js", ".jse", ".msi", ".reg", ".vb", ".vbe", ".vbs" };

        private Progress<int> uploadProgress;
        private string survey_attachment_file_path;

        /// <summary>
        /// Pencereyi göstermek için gerekli constructor
        /// </summary>
        public UploadFile()
        {
            InitializeComponent();
            // An implicit style keyed by the Window type does not reach derived window classes, so
            // it is applied here explicitly.
            this.Style = (Style)this.FindResource(typeof(Window));
            this.Closed += OnWindowClosed;
        }

        public int TotalNumberOfAttachments
        {
            // The window handles exactly one attachment.
            get { return 1; }
        }

        void OnWindowClosed(object sender, EventArgs e)
        {
            // Focus goes back to the owner when this window closes, so Owner must be set before
            // the window is shown.
            this.Owner.Focus();
        }

        /// <summary>
        /// Bu event handler dosya seçmeye olanak tanıyan Öğe penceresi açlması için tetiklenir
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Bt_attach_file_Click(object sender, RoutedEventArgs e)
        {
            // Kullanıcının sistemindeki dosyalara erişebilmesini sağlayan OpenFileDialog oluşturulur
            OpenFileDialog dlg = new OpenFileDialog();
            // bu değişken dosya seçme penceresinin önceki konumunu geri getirmesini sağlar
            dlg.RestoreDirectory = true;
            // ShowDialog blocks until the user picks a file or cancels.
            DialogResult result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                survey_attachment_file_path = dlg.FileName;
                // Send stays off until the new choice passes both checks below.
                this.bt_attachment_send.IsEnabled = false;
                FileInfo fi = new FileInfo(survey_attachment_file_path);
                // 1048576 bytes is one MiB, and the limit is 127 MiB. The division is in double,
                // so fractions count: 133169152 bytes is exactly 127.0 and passes, while one more
                // byte is rejected.
                if ((fi.Length / 1048576.0) > 127)
                {
                    MessageHandler.ShowMessageBox(Application.Current.Resources["poll_attachment_max_reached"].ToString(), Application.Current.Resources["poll_error"].ToString(), "OK", MessageBoxImage.Warning);
                    // The path is cleared so a rejected file is not kept as the current selection.
                    survey_attachment_file_path = null;
                    return;
                }
                // The extension with its leading dot is matched in lower case, so ".EXE" is
                // refused too. A file with no extension gives an empty string, which is not in the
                // list.
                if (!forbidden_file_extensions.Contains(Path.GetExtension(survey_attachment_file_path).ToLowerInvariant()))
                {
                    this.tb_attachment_file_address.Text = survey_attachment_file_path;
                    this.tb_attachment_file_title.Text = Path.GetFileName(survey_attachment_file_path);
                    this.bt_attachment_send.IsEnabled = true;
                }
                else
                {
                    MessageHandler.ShowMessageBox(Application.Current.Resources["poll_attachment_forbidden_file"].ToString(), Application.Current.Resources["poll_error"].ToString(), "", MessageBoxImage.Error);
                    survey_attachment_file_path = null;
                }
            }

        }

        //function یه فایل را با استفاده از اطلاعاتی که توسط سرور ارائه شده آپلود می کند
        private async void Bt_attachment_send_Click(object sender, RoutedEventArgs e)
        {
            string contentType = "";
            // Getting token from web server
            GetUploadTokenRequest tokenRequestObj = new GetUploadTokenRequest
            {
                Token = MainData.Token,
                Title = Path.GetFileName(survey_attachment_file_path),
                Description = tb_attachment_file_description.Text
            };
            
            ServiceResponse tokenResponseObj = await WebServiceConnector.getInstance().GetUploadTokenService(tokenRequestObj);
            
            // A code of 1 means success. Any other code is looked up in response_messages.
            if (tokenResponseObj.Code == 1)
            {
                // Uploading attachment
                uploadProgress = new Progress<int>();
                // The Progress was created on the UI thread, so this handler runs there even
                // though the upload reports from the worker thread. That is what lets it set the
                // controls directly.
                uploadProgress.ProgressChanged += (p, value) =>
                {
                    progress_upload.Value = value;
                    lb_progress_upload.Content = value.ToString() + "%";
                };
                
                // Data holds JSON whose UploadKey authorizes the upload request.
                string upload_key = JsonConvert.DeserializeObject<GetUploadTokenData>(tokenResponseObj.Data.ToString()).UploadKey;
                // The MIME type is inferred from the file name's extension only.
                contentType = MimeMapping.GetMimeMapping(Path.GetFileName(survey_attachment_file_path));                

                UploadFileRequest uploadRequestObj = new UploadFileRequest
                {
                    UploadKey = upload_key,
                    FileLink = survey_attachment_file_path
                };
                
                ServiceResponse uploadResponseObj = new ServiceResponse();
                // The upload call is synchronous, so it runs on its own thread to keep the window
                // responsive. When the upload fails, UploadFileService shows its own message and
                // returns null; the finally block then shows nothing more and the window stays open.
                Thread uploadThread = new Thread(o =>
                {
                    try
                    {
                        uploadResponseObj = WebServiceConnector.getInstance().UploadFileService(uploadRequestObj, uploadProgress, contentType);
                    }
                    finally
                    {
                        if (uploadResponseObj?.Code == 1)
                        {
                            UploadFileData uploadFileData = JsonConvert.DeserializeObject<UploadFileData>(uploadResponseObj.Data.ToString());
                            // The worker thread cannot touch WPF objects, so the results go back
                            // through the window's dispatcher.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // An open PollPage collects the attachment id. With none open, as
                                // when it was closed during the upload, there is nothing to add to.
                                PollPage pollPage = Application.Current.Windows.OfType<PollPage>().FirstOrDefault();
                                pollPage?.attachments_id.Add(uploadFileData.ID.ToString());
                                MessageHandler.ShowMessageBox(Application.Current.Resources["poll_attachment_successful"].ToString(), "", "", MessageBoxImage.Information);
                                this.Close();
                            }));
                        }
                        else if (uploadResponseObj != null)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                MessageHandler.ShowMessageBox(response_messages[uploadResponseObj.Code], Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
                            }));
                        }
                    }
                });
                uploadThread.Start();

            }
            else
            {
                MessageHandler.ShowMessageBox(response_messages[tokenResponseObj.Code], Application.Current.Resources["service_error"].ToString(), "OK", MessageBoxImage.Error);
            }         
        }
    }
}
