// Stand-in for the device maker's HID++ library: the common base of the simulated features.
namespace logi.hidppio
{
    /// <summary>A feature of a simulated device, known by its HID++ feature id.</summary>
    public abstract class HIDDeviceFeature
    {
        protected HIDDeviceFeature(int featureId)
        {
            FeatureId = featureId;
        }

        public int FeatureId { get; }

        /// <summary>The feature's descriptor; bit 0x40 of its Options tells the host not to offer it.</summary>
        public FeatureDescriptor Descr { get; } = new FeatureDescriptor();

        /// <summary>Serialises the callers that read and write the feature's changeable state from several threads.</summary>
        protected readonly object Sync = new object();
    }

    public class FeatureDescriptor
    {
        public int Options { get; set; }
    }
}
