using System;
using System.IO;
using ToolManager;
using Xunit;

namespace TelneTor.Tests
{
    [Collection("store")]
    public class ToolManagerTests
    {
        [Fact]
        public void ConfigSavesReadsAndClearsTaskFiles()
        {
            string path = Logcat.SaveConfig("taskUnitTest", "{\"a\":1}");
            Assert.True(File.Exists(path));
            Assert.Equal("{\"a\":1}", Logcat.GetConfig("taskUnitTest"));
            Logcat.SaveConfig("points", "p1");
            // Removes the task config while "points" survives.
            Logcat.ClearPreTask();
            Assert.Null(Logcat.GetConfig("taskUnitTest"));
            Assert.Equal("p1", Logcat.GetConfig("points"));
        }
    }
}
