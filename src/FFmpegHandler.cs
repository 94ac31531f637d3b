using FFME.Properties;
using System;
using System.Diagnostics;
using System.IO;

namespace FFME
{
	/// <summary>
	/// Runs ffmpeg.exe under the PWD setting and parses its stderr, where it writes both metadata
	/// and progress.
	/// </summary>
	class FFmpegHandler
	{
        public static Boolean Execute(String command, IProgress<int> progress)
       {
            try { 
            Process process = new Process();
            process.StartInfo.FileName = Settings.Default.PWD + "\\ffmpeg\\ffmpeg.exe";
            process.StartInfo.Arguments = command;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.Start();
            StreamReader reader = process.StandardError;
            string current;
            // Starts at 1 so a missing Duration line does not divide by zero; progress would then
            // exceed 100.
            double total = 1;
            double time = 0;
            do
            {
                current = reader.ReadLine();
                // Duration line example "Duration: 00:01:30.00, start: ..." becomes
                // "Duration:00:01:30.00" after removing spaces and cutting at the comma; dropping
                // 9 characters leaves 00:01:30.00, so total is 90. A Duration of N/A counts as
                // missing.
                if (current.Contains("Duration: ") && current.Contains("start:"))
                {
                    current = current.Replace(" ", "");
                    int index = current.IndexOf(',');
                    if (TimeSpan.TryParse(current.Remove(index).Remove(0, 9), out TimeSpan duration)) total = duration.TotalSeconds;
                }
                else if (current.Contains("time="))
                {
                    int start = current.IndexOf("time=");
                    int end = current.IndexOf(" ", start);
                    // With time=00:00:45.00 and total 90, progress reports ceil(50) = 50.
                    time = TimeSpan.Parse(current.Substring(start, end - start ).Replace(" ", "").Remove(0, 5)).TotalSeconds;
                    progress.Report((int)Math.Ceiling(time / total * 100));
                }
            }
            while (!reader.EndOfStream);
            process.WaitForExit();
            process.Close();
            }
            catch
            {
                // A run that fails to start, or output that can't be parsed, is a failure.
                return false;
            }
            return true;
        }

        public static String GetMovieID(String input_file_path)
        {
            String last_parameter = " -i \"" + input_file_path + "\"";
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = Settings.Default.PWD + "\\ffmpeg\\ffmpeg.exe";
                process.StartInfo.Arguments = last_parameter;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.Start();
                StreamReader reader = process.StandardError;
                do
                {
                    String currentLine = reader.ReadLine();
                    // The first stderr line containing "comment" holds the ID after its first
                    // ':', e.g. "    comment         : 4711" gives "4711"; the process is closed
                    // before it returns early.
                    if (currentLine.Contains("comment"))
                    {
                        process.Close();
                        return currentLine.Substring(currentLine.IndexOf(':') + 1).Trim();
                    }
                }
                while (!reader.EndOfStream);
                process.WaitForExit();
                process.Close();
            }
            catch
            {
            }
            return null;
        }

        public static String GetPoster(String input_file_path)
        {
            String output_temp_file_path = Path.GetDirectoryName(input_file_path) +"\\poster.png";
            // Stream 0:2 is copied as a single frame into poster.png in the input's folder.
            String last_parameter = "-y -i \"" + input_file_path + "\" -c copy -map 0:2 -vframes 1 \"" + output_temp_file_path + "\"";
            
            try
            {
                // An earlier movie's poster is removed first, so only this run's output counts.
                File.Delete(output_temp_file_path);
                Process process = new Process();
                process.StartInfo.FileName = Settings.Default.PWD + "\\ffmpeg\\ffmpeg.exe";
                process.StartInfo.Arguments = last_parameter;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.Start();
                StreamReader reader = process.StandardError;
                // Stderr is drained so ffmpeg does not block on a full pipe before exiting.
                do
                {
                    reader.ReadLine();
                }
                while (!reader.EndOfStream);
                process.WaitForExit();
                process.Close();
            }
            catch
            {
            }
          
              // Success is judged by the output file existing.
              return File.Exists(output_temp_file_path) ? output_temp_file_path : null;
        }
     

    }
}
