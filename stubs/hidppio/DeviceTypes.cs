// Stand-in for the device maker's HID++ library: the small types that describe a simulated device handle.
namespace logi.hidppio
{
    public enum BaseDeviceType
    {
        UNKNOWN,
        MOUSE,
        KEYBOARD,
        RECEIVER,
    }

    public enum DeviceTransportType
    {
        USB,
        BLUETOOTH,
        BLE,
        /// <summary>Reached by radio through a receiver.</summary>
        RECEIVER,
    }

    /// <summary>The radio protocol a device paired to a receiver speaks.</summary>
    public enum HidppProtocolType
    {
        HIDPP_PROTO_NONE,
        HIDPP_PROTO_LIGHTSPEED_1,
        HIDPP_PROTO_LIGHTSPEED_2,
        HIDPP_PROTO_LIGHTSPEED_2_CA,
        HIDPP_PROTO_LIGHTSPEED_2_LLPM,
        HIDPP_PROTO_LIGHTSPEED_2_CA_CRC24,
    }

    /// <summary>A handle's index: a receiver, or a device plugged in directly, is RECEIVER; a paired device has its slot.</summary>
    public enum HidppDeviceIndex : byte
    {
        DEVICE_1 = 0x01,
        DEVICE_2 = 0x02,
        DEVICE_3 = 0x03,
        DEVICE_4 = 0x04,
        DEVICE_5 = 0x05,
        DEVICE_6 = 0x06,
        RECEIVER = 0xFF,
    }

    public class FeatureVersion
    {
        public FeatureVersion(int major)
        {
            Major = major;
        }

        public int Major { get; }
    }
}
