// Stand-in for the device maker's HID++ library: simulated feature 0x80E0, the wheel's jump-timing state.
namespace logi.hidppio
{
    /// <summary>GetState answers with the error set in Failure, when one is set.</summary>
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

        private WheelStatus _wheel_status;

        public Feature80E0(WheelStatus wheelStatus) : base(0x80E0)
        {
            _wheel_status = wheelStatus;
        }

        public State GetState()
        {
            ThrowIfFailing();
            lock (Sync)
                return new State { wheel_status = _wheel_status };
        }

        /// <summary>Simulates the host taking the wheel, or handing it back.</summary>
        public void SetWheelStatus(WheelStatus wheelStatus)
        {
            lock (Sync)
                _wheel_status = wheelStatus;
        }
    }
}
