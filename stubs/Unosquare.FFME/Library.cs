// Stand-in for the FFME media library (Unosquare.FFME), which no registry here serves. It holds
// only what this client calls: the folder where the library would look for FFmpeg.
namespace Unosquare.FFME
{
    public static class Library
    {
        public static string FFmpegDirectory { get; set; }
    }
}
