/*
 * Points PlatformsConfiguration at a platforms.cfg in a fresh temporary folder and checks that
 * what Update saves loads back, and that an unreadable file loads as defaults. Singleton is
 * cleared before each load so LoadFromFile reads the file anew, and Dispose puts the previous path
 * back for other tests.
 */
using System;
using System.IO;
using LorreNix.PlatformPackage;
using Xunit;

namespace MCT.Tests
{
    public class PlatformsConfigurationTests : IDisposable
    {
        readonly string _oldPath = PlatformsConfiguration.path;
        readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public PlatformsConfigurationTests()
        {
            Directory.CreateDirectory(_folder);
            PlatformsConfiguration.path = Path.Combine(_folder, "platforms.cfg");
            PlatformsConfiguration.Singleton = null;
        }

        public void Dispose()
        {
            PlatformsConfiguration.path = _oldPath;
            PlatformsConfiguration.Singleton = null;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void UpdateSavesWhatLoadReadsBack()
        {
            // The folder starts empty, so this load runs with no file present.
            PlatformsConfiguration.LoadFromFile();
            PlatformsConfiguration.Singleton.maximalHeaveFactor = .4f;
            PlatformsConfiguration.Singleton.platformModel = PlatformModel.MotionVRPlus;
            // Update takes the left then the right TickInformation as baselines and saves the
            // configuration, including the fields set just above.
            PlatformsConfiguration.Update(new TickInformation(DateTime.Now, 0, 1, 2, 3, 4), new TickInformation(DateTime.Now, 0, 5, 6, 7, 8));

            PlatformsConfiguration.Singleton = null;
            PlatformsConfiguration.LoadFromFile();
            var loaded = PlatformsConfiguration.Singleton;
            Assert.Equal(.4f, loaded.maximalHeaveFactor);
            Assert.Equal(PlatformModel.MotionVRPlus, loaded.platformModel);
            Assert.Equal(new[] { 1f, 2f, 3f, 4f }, new[] { loaded.leftBaseline.frontLeft, loaded.leftBaseline.frontRight, loaded.leftBaseline.rearLeft, loaded.leftBaseline.rearRight });
            // The right baseline totals 5 + 6 + 7 + 8 = 26.
            Assert.Equal(26f, loaded.rightBaseline.GetTotalWeight());
        }

        [Fact]
        public void UnreadableFileGivesAFreshConfiguration()
        {
            // A file that does not parse still loads, as a configuration with default values.
            File.WriteAllText(PlatformsConfiguration.path, "{ not json");
            PlatformsConfiguration.LoadFromFile();

            var loaded = PlatformsConfiguration.Singleton;
            Assert.Equal(1f, loaded.maximalHeaveFactor);
            Assert.Equal(PlatformModel.None, loaded.platformModel);
            Assert.Equal(0f, loaded.leftBaseline.GetTotalWeight());
            Assert.Equal(0f, loaded.rightBaseline.GetTotalWeight());
        }
    }
}
