/*
 * Checks that the resource keys the client source reads, taken as a sorted distinct list, match
 * the x:Key entries of every language dictionary exactly. A second test checks DisplayData's
 * PersianName.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FFME.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void EveryLanguageDefinesExactlyTheKeysTheCodeReads()
        {
            string src = Path.Combine(TestPaths.Root, "src");
            var used = Directory.GetFiles(src, "*.*", SearchOption.AllDirectories)
                .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !f.Contains(Path.Combine("Resources", "Lang")) && !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"Resources\[""(\w+)""\]|\{DynamicResource (\w+)\}|FindResource\(""(\w+)""\)|SetResourceReference\([\w.]+, ""(\w+)""\)").Cast<Match>())
                .Select(m => m.Groups.Cast<Group>().Skip(1).First(g => g.Success).Value)
                .Distinct().OrderBy(k => k).ToList();
            // Guards against a scan that matched nothing or too little.
            Assert.Contains("service_file_upload_max_size_exceed", used);

            foreach (string lang in new[] { "fa", "ar", "en", "spa" })
            {
                string xaml = File.ReadAllText(Path.Combine(src, "Resources", "Lang", lang + ".xaml"));
                var defined = Regex.Matches(xaml, @"x:Key=""(\w+)""").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(k => k).ToList();
                // Equality catches a key that is read but not defined, and also a defined key that
                // nothing reads.
                Assert.Equal(used, defined);
            }
        }

        [Fact]
        public void DisplayDataReadsItsPersianNameFromStrings()
        {
            Assert.Equal("نمایشگر", new DisplayData().PersianName);
        }
    }
}
