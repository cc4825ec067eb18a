/*
 * Starts the host on empty storage with storage and camera granted and checks that the demo main
 * form shows the Demo user, the Main warehouse and the application change button.
 */
using Xunit;

namespace MobileSMARTS.Tests
{
    public class StartTests
    {
        [Fact]
        public void ColdStartOnEmptyStorageShowsTheDemoMainForm()
        {
            using var host = HostProcess.Run("--grant", "android.permission.WRITE_EXTERNAL_STORAGE,android.permission.CAMERA");
            host.WaitFor("[Exit]");
            host.Send("screen");
            host.WaitFor("User: Demo");
            Assert.Contains("Warehouse: Main warehouse", host.Output);
            Assert.Contains("[Change application]", host.Output);
        }
    }
}
