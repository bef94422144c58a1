// Stand-in for the device maker's HID++ library: the common base of the simulated features.
using logi.hidppio.errors;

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

        /// <summary>While set, the requests of this feature that can fail answer with this error.</summary>
        public ResponseError Failure { get; set; }

        /// <summary>Serialises the callers that read and write the feature's changeable state from several threads.</summary>
        protected readonly object Sync = new object();

        /// <summary>Throws the error set in <see cref="Failure"/>, if any.</summary>
        protected void ThrowIfFailing()
        {
            ResponseError failure = Failure;
            if (failure != null)
                throw failure;
        }
    }

    public class FeatureDescriptor
    {
        public int Options { get; set; }
    }
}
