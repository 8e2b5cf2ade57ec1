using System;
using System.IO;
using Xunit;

// The program's settings are process-wide (AppSettings, pipes, the exe's config file): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Paths of the checkout: the program's output folder and the example rule file.
    /// </summary>
    internal static class TestEnvironment
    {
        internal static readonly string Root = FindRoot();
        internal static readonly string BinFolder = Path.Combine(Root, "bin");
        internal static readonly string ExampleFolder = Path.Combine(Root, "example");

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the folder holding Program.slnx. If none is
            // found, dir becomes null past the root and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "Program.slnx")))
            {
                // BaseDirectory ends with a separator, and without TrimEnd GetDirectoryName would
                // return the same folder.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        /// <summary>
        /// A new empty folder.
        /// </summary>
        internal static string NewFolder()
        {
            // The GUID gives every call a fresh folder. Nothing deletes these folders afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "rbtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
