using App.Media;
using WelteVio;
using Xunit;

namespace AppMedia.Tests {
    /// <summary>
    /// The model tables are hidden strings, so the device values here are their placeholders.
    /// </summary>
    public class DeviceModelResolverTests {
        [Fact]
        public void ModelCodeIsTriedFirst() {
            Assert.Equal(DeviceModelType.iPad, DeviceModelResolver.ResolveModel(StringTable.Get(8982), StringTable.Get(7167), null));
        }

        [Fact]
        public void ProductTypeNeedsTheColour() {
            Assert.Equal(DeviceModelType.iPad, DeviceModelResolver.ResolveModel(StringTable.Get(8982), null, "any"));
            Assert.Equal(DeviceModelType.None, DeviceModelResolver.ResolveModel(StringTable.Get(8982), null, null));
        }

        [Fact]
        public void ColourPicksTheBlackOrWhiteVariant() {
            Assert.Equal(DeviceModelType.iPad2Black, DeviceModelResolver.ResolveModel(StringTable.Get(9012), null, "a " + StringTable.Get(9329)));
            Assert.Equal(DeviceModelType.iPad2White, DeviceModelResolver.ResolveModel(StringTable.Get(9012), null, "white"));
        }

        [Fact]
        public void ProductTypeSubstringsComeLastAndUnknownIsNone() {
            Assert.Equal(DeviceModelType.iPod5Black, DeviceModelResolver.ResolveModel("X" + StringTable.Get(9362).ToUpperInvariant(), "unknown", null));
            Assert.Equal(DeviceModelType.None, DeviceModelResolver.ResolveModel(null, null, null));
        }
    }
}
