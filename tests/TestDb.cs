using System;
using System.IO;
using System.Runtime.CompilerServices;
using BRADEVAN;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TT.Tests
{
    // Points the program's data folder at a temp folder before any test touches Repository.
    static class TestDb
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "tt-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Repository.DataFolder = Folder;
        }

        public static TTDatabase Db => Repository.Instance.TTDatabase;
    }
}
