using AutomateHost;
using SyvoRo.LabTech.ControlCenter;
using Xunit;

namespace DorroZo.Tests
{
    [Collection("database")]
    public class ControlCenterTests
    {
        [Fact]
        public void PluginReportsItsResources()
        {
            var host = new ServerHost(new HostDatabase());
            var plugin = new Plugin();
            Assert.Equal("Belnetia SecureAnywhere", plugin.Name);
            Assert.Equal(4, plugin.Version);
            Assert.True(plugin.IsCompatible(host) && plugin.IsLicensed(host) && plugin.Install(host) && plugin.Remove(host));
        }
    }
}
