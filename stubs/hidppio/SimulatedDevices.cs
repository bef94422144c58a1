// Stand-in for the device maker's HID++ library: the simulated devices a provider announces by default.
using logi.hidppio.onboard_profiles;
using System.Collections.Generic;

namespace logi.hidppio
{
    public static class SimulatedDevices
    {
        /// <summary>
        /// A receiver with one connected paired mouse, and a second, legacy mouse waiting to pair with it.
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
            receiver.OfferForPairing(CreateMouse("sim-mouse-2", 0xC5A1, 0x4F02000000000000, "Simulated Mouse 2", true));
            return new List<HidppDevice> { receiver, mouse };
        }

        /// <summary>
        /// A mouse with the features the host uses. Its report rates are extended (8061) and its
        /// lighting is by cluster (8071); a legacy mouse has only legacy rates (8060), without the
        /// 125 Hz its second profile holds, and logo and side zones (8070). Its profiles hold the
        /// lighting zones its lighting feature describes.
        /// </summary>
        public static HidppDevice CreateMouse(string id, ushort productId, ulong modelId, string name, bool legacy = false)
        {
            DPIRange[] ranges = { new DPIRange(100, 25600, 50) };
            ReportRate[] rates = { ReportRate.REPORT_RATE_125, ReportRate.REPORT_RATE_250, ReportRate.REPORT_RATE_500, ReportRate.REPORT_RATE_1000 };
            if (legacy)
            {
                rates = new[] { ReportRate.REPORT_RATE_250, ReportRate.REPORT_RATE_500, ReportRate.REPORT_RATE_1000 };
            }
            ReportRateExtended[] extended = { ReportRateExtended.REPORT_RATE_USB_8MS, ReportRateExtended.REPORT_RATE_USB_4MS, ReportRateExtended.REPORT_RATE_USB_2MS,
                ReportRateExtended.REPORT_RATE_USB_1MS, ReportRateExtended.REPORT_RATE_USB_X2, ReportRateExtended.REPORT_RATE_USB_X4 };
            Feature8071.EFFECT_ID[] effects = { Feature8071.EFFECT_ID.DISABLED, Feature8071.EFFECT_ID.FIXED, Feature8071.EFFECT_ID.CYCLING,
                Feature8071.EFFECT_ID.COLOR_WAVE, Feature8071.EFFECT_ID.PULSING_BREATHING_WAVEFORM };
            Feature8071.EFFECT_ID[] multiClusterEffects = { Feature8071.EFFECT_ID.COLOR_WAVE_CONFIGURABLE, Feature8071.EFFECT_ID.SMOOTH_STAR_BREATHING };

            List<HIDDeviceFeature> features = new List<HIDDeviceFeature>
            {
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
                new Feature80E0(Feature80E0.WheelStatus.DEVICE),
                new Feature8110(),
            };
            if (legacy)
            {
                Feature8100 f8100 = new Feature8100(ComponentId.logo, ComponentId.side, ComponentId.logo_power_save, ComponentId.side_power_save);
                OnboardProfile profile = f8100.GetProfile(2);
                profile.SetReportRate(ReportRate.REPORT_RATE_125);
                profile.SetReportRateWired(ReportRateExtended.REPORT_RATE_EXT_125);
                profile.SetReportRateWireless(ReportRateExtended.REPORT_RATE_EXT_125);
                f8100.WriteProfileData(2, profile).Wait();
                features.Add(new Feature8070(2));
                features.Add(f8100);
            }
            else
            {
                features.Add(new Feature8061(extended, extended, extended, extended));
                features.Add(new Feature8071(new[] { effects, effects }, multiClusterEffects));
                features.Add(new Feature8100(ComponentId.cluster_0_active, ComponentId.cluster_1_active, ComponentId.cluster_0_passive, ComponentId.cluster_1_passive, ComponentId.lighting_flag));
            }
            return new HidppDevice(id, BaseDeviceType.MOUSE, productId, features.ToArray());
        }
    }
}
