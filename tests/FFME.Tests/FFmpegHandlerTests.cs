/*
 * Tests FFmpegHandler's GetMovieID, GetPoster and Execute on clips that the machine's ffmpeg makes
 * on the fly. xUnit builds a new instance for each test, so each test gets its own temporary root
 * with a movies folder. The constructor links the ffmpeg found on PATH into that root as
 * ffmpeg/ffmpeg.exe and points Settings.Default.PWD at the root, so FFmpegHandler runs it from
 * there. Dispose deletes the root again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FFME.Properties;
using Xunit;

namespace FFME.Tests
{
    /// <summary>
    /// Runs FFmpegHandler against the machine's ffmpeg, linked as ffmpeg/ffmpeg.exe under a
    /// temporary PWD.
    /// </summary>
    public class FFmpegHandlerTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the files of different tests apart.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ffme-" + Guid.NewGuid().ToString("N"));
        private readonly string movies;
        private readonly string ffmpeg;

        public FFmpegHandlerTests()
        {
            movies = Path.Combine(root, "movies");
            Directory.CreateDirectory(movies);
            Directory.CreateDirectory(Path.Combine(root, "ffmpeg"));
            // PATH is split on ':', the Unix separator. First throws when no directory holds
            // ffmpeg, so these tests need ffmpeg on PATH.
            ffmpeg = Environment.GetEnvironmentVariable("PATH").Split(':').Select(d => Path.Combine(d, "ffmpeg")).First(File.Exists);
            // Only a symbolic link is made, so the test runs the real binary under the name
            // FFmpegHandler expects.
            Run("ln", "-s \"" + ffmpeg + "\" \"" + Path.Combine(root, "ffmpeg", "ffmpeg.exe") + "\"");
            Settings.Default.PWD = root;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The exit code is not checked, so a failed ffmpeg call shows up only in later assertions.
        /// </summary>
        private static void Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
                process.WaitForExit();
        }

        /// <summary>
        /// A two-second clip; the tagged one also has a PNG cover as stream 0:2 and a comment tag.
        /// </summary>
        private string MakeClip(string name, bool tagged)
        {
            string clip = Path.Combine(movies, name);
            // Synthetic inputs: two seconds of 64x48 test video at 25 fps, plus a sine tone.
            string sources = "-v error -y -f lavfi -i testsrc=duration=2:size=64x48:rate=25 -f lavfi -i sine=duration=2 ";
            if (tagged)
            {
                string cover = Path.Combine(root, "cover.png");
                Run(ffmpeg, "-v error -y -f lavfi -i color=c=red:s=32x32 -frames:v 1 \"" + cover + "\"");
                // Input 0 gives the video, input 1 the audio, and input 2 the PNG, marked as
                // attached_pic. The comment tag holds the value the GetMovieID test expects back.
                sources += "-i \"" + cover + "\" -map 0:v -map 1:a -map 2:v -c:v:0 mpeg4 -c:v:1 png -disposition:v:1 attached_pic -metadata comment=4711 ";
            }
            Run(ffmpeg, sources + "\"" + clip + "\"");
            return clip;
        }

        [Fact]
        public void GetMovieID_GivesTheCommentTagsValue()
        {
            Assert.Equal("4711", FFmpegHandler.GetMovieID(MakeClip("tagged.mp4", true)));
            // A clip without a comment tag gives null.
            Assert.Null(FFmpegHandler.GetMovieID(MakeClip("plain.mp4", false)));
        }

        [Fact]
        public void GetPoster_WritesTheCoverAndNeverReturnsAnEarlierOne()
        {
            string poster = FFmpegHandler.GetPoster(MakeClip("tagged.mp4", true));
            Assert.NotNull(poster);
            // The first four bytes must be the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(poster).Take(4));

            // poster.png of the first movie is still beside the clip without a cover.
            Assert.Null(FFmpegHandler.GetPoster(MakeClip("plain.mp4", false)));
        }

        [Fact]
        public void Execute_ReportsRisingProgressAndFailsWithoutFfmpeg()
        {
            string clip = MakeClip("tagged.mp4", true);
            var progress = new RecordingProgress();
            Assert.True(FFmpegHandler.Execute("-y -i \"" + clip + "\" \"" + Path.Combine(movies, "out.mp4") + "\"", progress));
            Assert.NotEmpty(progress.Values);
            // Comparing against the sorted copy checks that the percents never go down.
            Assert.Equal(progress.Values.OrderBy(v => v), progress.Values);
            Assert.True(progress.Values.Last() >= 95);

            // Two frames of 10:00:01 each: a Duration of ten hours or more keeps its first digit.
            string long_clip = Path.Combine(movies, "long.mkv");
            // A rate of 1/36001 with a length of 72002 seconds gives a Duration of 20:00:02.
            Run(ffmpeg, "-v error -y -f lavfi -i color=c=red:s=16x16:r=1/36001:d=72002 -c:v png \"" + long_clip + "\"");
            progress = new RecordingProgress();
            Assert.True(FFmpegHandler.Execute("-y -i \"" + long_clip + "\" -c copy \"" + Path.Combine(movies, "long2.mkv") + "\"", progress));
            Assert.NotEmpty(progress.Values);
            // Even for that length, every reported value must stay within 0 to 100.
            Assert.All(progress.Values, v => Assert.InRange(v, 0, 100));

            // A generated input reports its Duration as N/A.
            Assert.True(FFmpegHandler.Execute("-y -f lavfi -i testsrc=duration=1:size=32x32 \"" + Path.Combine(movies, "na.mp4") + "\"", new RecordingProgress()));

            File.Delete(Path.Combine(root, "ffmpeg", "ffmpeg.exe"));
            // With the link gone, Execute must return false rather than throw.
            Assert.False(FFmpegHandler.Execute("-y -i \"" + clip + "\" \"" + Path.Combine(movies, "out2.mp4") + "\"", new RecordingProgress()));
        }
    }
}
