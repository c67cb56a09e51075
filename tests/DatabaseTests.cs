using System.IO;
using BRADEVAN;
using Xunit;

namespace TT.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void MissingDatabaseIsCreatedAndUpgraded()
        {
            TTDatabase db = TestDb.Db;
            Assert.True(File.Exists(Path.Combine(TestDb.Folder, "TT.sdf")));
            Assert.True(Repository.Instance.VersionVerified);
            Configuration config = db.GetConfiguration();
            Assert.Equal("7.0.62", config.GetCurrentVersionNum2());
            Assert.Equal(TTDatabase.CURRENT_VERSION_MAJOR, config.VersionMajor);
            Assert.Equal(TTDatabase.CURRENT_VERSION_BUILD, config.VersionBuild2);
        }
    }
}
