// Stand-in for the device maker's HID++ library: simulated feature 0x80E0, the wheel's jump-timing state.
namespace logi.hidppio
{
    public class Feature80E0 : HIDDeviceFeature
    {
        public enum WheelStatus
        {
            DEVICE,
            HOST,
        }

        public class State
        {
            public WheelStatus wheel_status;
        }

        private readonly WheelStatus _wheel_status;

        public Feature80E0(WheelStatus wheelStatus) : base(0x80E0)
        {
            _wheel_status = wheelStatus;
        }

        public State GetState()
        {
            return new State { wheel_status = _wheel_status };
        }
    }
}
