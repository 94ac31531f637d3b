/*
 * Points the media library at the ffmpeg folder when the application starts.
 */
using System.Windows;

namespace FFME
{
    public partial class App : Application
    {
        public App()
        {
            Unosquare.FFME.Library.FFmpegDirectory = "ffmpeg";
        }
    }
}
