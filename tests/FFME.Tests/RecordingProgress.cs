using System;
using System.Collections.Generic;

namespace FFME.Tests
{
    /// <summary>
    /// Keeps every reported value in order, on the reporting thread.
    /// </summary>
    class RecordingProgress : IProgress<int>
    {
        public List<int> Values { get; } = new List<int>();

        public void Report(int value)
        {
            Values.Add(value);
        }
    }
}
