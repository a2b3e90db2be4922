using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game keeps one session, one rules table and one engine scene: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnderworldExporter.Tests
{
    internal static class TestFolders
    {
        [ModuleInitializer]
        internal static void fUseTempUserFolders()
        {
            // The user and cache folders in a fresh temp folder, so no test touches the real ones.
            string lsRoot = Path.Combine(Path.GetTempPath(), "uw-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(lsRoot, "data"));
            Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(lsRoot, "cache"));
        }
    }
}
