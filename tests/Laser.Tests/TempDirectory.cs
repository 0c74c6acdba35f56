/*
 * Gives each test a new, uniquely named directory under the system temp path and makes it the
 * current directory. Dispose switches back to the saved directory, then deletes the new one with
 * its contents. Test parallelization is turned off for the assembly, since the current directory
 * is shared by the whole process.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Laser.Tests
{
    /// <summary>A fresh working directory for one test; the previous one is restored on dispose.</summary>
    public sealed class TempDirectory : IDisposable
    {
        private readonly string _previous = Environment.CurrentDirectory;

        public TempDirectory()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "laser-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string Path { get; }

        public void Dispose()
        {
            Environment.CurrentDirectory = _previous;
            Directory.Delete(Path, true);
        }
    }
}
