using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// The start adds the vendor's door-controller models (VendorSpecific.ConfigurePanelModels), the
    /// elevator models among them since the vendor's features include elevators.
    /// </summary>
    public class SystemManagerPanelModelTests
    {
        [Fact]
        public void TheStartRegistersTheVendorsPanelModels()
        {
            using var host = new SystemManagerHost();

            var models = host.Server.Services.GetRequiredService<IPanelModelManager>();

            Assert.Equal(FirmwareDeviceType.TDM, models.FindPanelModelSync("poe-tdm").FirmwareDeviceType);
            Assert.Equal(PanelClassification.Elevator, models.FindPanelModelSync("POE-Elevator-64").PanelType);
        }
    }
}
