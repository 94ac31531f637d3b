using System.IO;

// Test classes share Settings.Default, whose first load under Mono is not thread-safe
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FFME.Tests
{
    static class TestPaths
    {
        /// <summary>
        /// The checkout's top folder, found from the test assembly's folder.
        /// </summary>
        public static string Root
        {
            get
            {
                string dir = System.AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "FFME.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }
    }
}
