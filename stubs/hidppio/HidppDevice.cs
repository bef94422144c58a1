// Stand-in for the device maker's HID++ library: a simulated device handle.
namespace logi.hidppio
{
    public class DeviceBase
    {
    }

    public class HidppDevice : DeviceBase
    {
    }
}
