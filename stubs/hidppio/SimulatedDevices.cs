// Stand-in for the device maker's HID++ library: the simulated devices a provider announces by default.
using System.Collections.Generic;

namespace logi.hidppio
{
    public static class SimulatedDevices
    {
        /// <summary>
        /// A receiver with one connected paired mouse, and a second mouse waiting to pair with it.
        /// </summary>
        public static List<HidppDevice> CreateDefaultSet()
        {
            HidppDevice receiver = new HidppDevice("sim-receiver-1", BaseDeviceType.RECEIVER, 0xC5A0, new Feature0003(0xC5A0000000000000))
            {
                Protocol = new System.Version(4, 0),
                SlotCount = 2,
            };
            HidppDevice mouse = CreateMouse("sim-mouse-1", 0xC5A1, 0x4F01000000000000, "Simulated Mouse");
            receiver.Pair(mouse);
            receiver.OfferForPairing(CreateMouse("sim-mouse-2", 0xC5A1, 0x4F02000000000000, "Simulated Mouse 2"));
            return new List<HidppDevice> { receiver, mouse };
        }

        /// <summary>A mouse that exposes every feature the host uses.</summary>
        public static HidppDevice CreateMouse(string id, ushort productId, ulong modelId, string name)
        {
            DPIRange[] ranges = { new DPIRange(100, 25600, 50) };
            ReportRate[] rates = { ReportRate.REPORT_RATE_125, ReportRate.REPORT_RATE_250, ReportRate.REPORT_RATE_500, ReportRate.REPORT_RATE_1000 };
            ReportRateExtended[] extended = { ReportRateExtended.REPORT_RATE_USB_8MS, ReportRateExtended.REPORT_RATE_USB_4MS, ReportRateExtended.REPORT_RATE_USB_2MS,
                ReportRateExtended.REPORT_RATE_USB_1MS, ReportRateExtended.REPORT_RATE_USB_X2, ReportRateExtended.REPORT_RATE_USB_X4 };
            Feature8071.EFFECT_ID[] effects = { Feature8071.EFFECT_ID.DISABLED, Feature8071.EFFECT_ID.FIXED, Feature8071.EFFECT_ID.CYCLING,
                Feature8071.EFFECT_ID.COLOR_WAVE, Feature8071.EFFECT_ID.PULSING_BREATHING_WAVEFORM };
            Feature8071.EFFECT_ID[] multiClusterEffects = { Feature8071.EFFECT_ID.COLOR_WAVE_CONFIGURABLE, Feature8071.EFFECT_ID.SMOOTH_STAR_BREATHING };

            return new HidppDevice(id, BaseDeviceType.MOUSE, productId,
                new Feature0003(modelId),
                new Feature0005(name),
                new Feature00C3(false),
                new Feature1000(80, Feature1000.BATTERY_STATUS.DISCHARGING),
                new Feature1001(new Feature1001.BatteryInfo { battery_voltage = 3900, charge_status = Feature1001.BATTERY_INFO.DISCHARGING }),
                new Feature1004(new Feature1004.BatteryStatus { state_of_charge = 80, charging_status = Feature1004.BATTERY_WORKFLOW.DISCHARGING }),
                new Feature1B0C(new Feature1B0C.Capabilities { analog_buttons_bitfield = 0b11, analog_button_level_resolution = 40, rt_sensitivity_resolution = 20, haptics_resolution = 5 }),
                new Feature2201(ranges, rates),
                new Feature2202(ranges, ranges, rates, true, true),
                new Feature8060(rates),
                new Feature8061(extended, extended, extended, extended),
                new Feature8070(2),
                new Feature8071(new[] { effects, effects }, multiClusterEffects),
                new Feature80E0(Feature80E0.WheelStatus.DEVICE),
                new Feature8110(),
                new Feature8100()
            );
        }
    }
}
