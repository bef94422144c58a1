using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using logi.hidppio;
using OnboardMemoryManager.Controllers;
using OnboardMemoryManager.Models;
using Xunit;

namespace OnboardMemoryManager.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// A mouse handle with product id 0xC081 and no protocol set. It is used where only the
        /// features matter.
        /// </summary>
        private static HIDDevice Device(params HIDDeviceFeature[] features) =>
            new HIDDevice(new HidppDevice("d", BaseDeviceType.MOUSE, 0xC081, features), new CancellationTokenSource());

        /// <summary>
        /// The defaults give a protocol 4 receiver with product id 0xC5A0 and two slots. The
        /// compatibility cases vary one argument at a time from these.
        /// </summary>
        private static HIDReceiver Receiver(int major = 4, BaseDeviceType type = BaseDeviceType.RECEIVER, ushort pid = 0xC5A0, int slots = 2) =>
            new HIDReceiver(new HidppDevice("r", type, pid) { Protocol = new Version(major, 0), SlotCount = slots }, new CancellationTokenSource());

        // J3: the identity a listed device shows comes from 0003/0005 from protocol 2 on, from the handle before.
        [Theory]
        [InlineData(4, 0x4F01000000000000L, 7, "Mouse")]
        [InlineData(1, 0xC081L, 0, "")]
        public async Task InitReadsTheIdentityThroughTheProtocolsFeatures(int major, long productId, long extendedId, string name)
        {
            // The handle's product id is 0xC081, while 0003 holds 0x4F01000000000000 and extended
            // id 7. At protocol 4 all three values come from the features. At protocol 1 ProductID
            // stays at the handle's 0xC081, the extended id is 0 and the name is empty.
            var device = new HIDDevice(new HidppDevice("m", BaseDeviceType.MOUSE, 0xC081,
                new Feature0003(0x4F01000000000000, 7), new Feature0005("Mouse")) { Protocol = new Version(major, 0) }, new CancellationTokenSource());

            await device.InitAsync();

            Assert.Equal((productId, extendedId, name), (device.ProductID, device.ExtendedModelID, device.DeviceName));
        }

        [Fact]
        public async Task InitOfAnUnpluggedDeviceFails()
        {
            HidppDevice handle = SimulatedDevices.CreateMouse("m", 0xC5A0, 0, "Mouse");
            // CreateMouse gives a connected handle, so the flag is cleared before the model is
            // built. Assert.ThrowsAsync checks the exact type, so this pins a plain Exception, not
            // a subclass.
            handle.IsConnected = false;

            Exception e = await Assert.ThrowsAsync<Exception>(() => new HIDDevice(handle, new CancellationTokenSource()).InitAsync());
            Assert.Equal("Device not connected", e.Message);
        }

        [Theory]
        [InlineData(DeviceTransportType.USB, false, HIDDevice.ConnectionType.USB)]
        [InlineData(DeviceTransportType.USB, true, HIDDevice.ConnectionType.LIGHTSPEED)]
        [InlineData(DeviceTransportType.BLUETOOTH, true, HIDDevice.ConnectionType.BLUETOOTH)]
        [InlineData(DeviceTransportType.BLE, false, HIDDevice.ConnectionType.BLUETOOTH)]
        [InlineData(DeviceTransportType.RECEIVER, false, HIDDevice.ConnectionType.UNKNOWN)]
        public void ConnectionTypeFollowsTransportAndParent(DeviceTransportType transport, bool parent, HIDDevice.ConnectionType type)
        {
            // TransportType is set before the model is built. Parent is set afterwards, and it
            // only changes USB, which becomes LIGHTSPEED. Bluetooth and BLE both give BLUETOOTH,
            // and RECEIVER transport gives UNKNOWN.
            var device = new HIDDevice(new HidppDevice("d", BaseDeviceType.MOUSE, 0xC5A0) { TransportType = transport }, new CancellationTokenSource());
            if (parent)
                device.Parent = Receiver();

            Assert.Equal(type, device.ActiveConnectionType);
        }

        [Theory]
        [InlineData(0xC53A, "Wireless charging receiver")]
        [InlineData(0xC5A0, "USB receiver")]
        public void ReceiverIsNamedByItsProductId(int pid, string name)
        {
            // Only the product id differs between the two cases. 0xC53A gets the charging-receiver
            // name, and 0xC5A0 gets the generic one.
            Assert.Equal(name, Receiver(pid: (ushort)pid).DeviceName);
        }

        // J3, J19: only a receiver that can take a pairing is listed.
        [Theory]
        [InlineData(4, BaseDeviceType.RECEIVER, 0xC5A0, 0, true)]
        [InlineData(1, BaseDeviceType.RECEIVER, 0xC5A0, 0, true)]
        [InlineData(3, BaseDeviceType.RECEIVER, 0xC5A0, 0, false)]
        [InlineData(4, BaseDeviceType.KEYBOARD, 0xC5A0, 0, false)]
        [InlineData(4, BaseDeviceType.RECEIVER, 0xC52B, 0, false)]
        [InlineData(4, BaseDeviceType.RECEIVER, 0xC5A0, 2, false)]
        public async Task ReceiverIsCompatibleOnlyWithQuadPairingAFreeSlotAndNoBlacklistedId(int major, BaseDeviceType type, int pid, int paired, bool compatible)
        {
            // Protocols 4 and 1 pass and 3 fails. A keyboard type fails, and so does product id
            // 0xC52B. Two paired devices fill both default slots, so that case fails as well.
            HIDReceiver receiver = Receiver(major, type, (ushort)pid);
            for (int i = 0; i < paired; i++)
                receiver.AddPairedDevice(Device());

            Assert.Equal(compatible, await receiver.IsCompatible());
        }

        [Fact]
        public async Task UnpluggedReceiverIsNotCompatible()
        {
            HIDReceiver receiver = Receiver();
            // The connection is dropped after the receiver is built, so IsCompatible has to check
            // it on each call.
            receiver.HidppDeviceHandle.IsConnected = false;
            Assert.False(await receiver.IsCompatible());
        }

        // J19: pairing takes the waiting mouse into the first free slot; with none waiting it times out.
        [Fact]
        public async Task PairingTakesTheWaitingMouseAndThenTimesOut()
        {
            HIDReceiver receiver = Receiver();
            // The receiver starts empty, so the offered mouse lands in DEVICE_1, and its Parent
            // becomes the receiver's handle.
            HidppDevice mouse = SimulatedDevices.CreateMouse("m", 0xC5A1, 0, "Mouse");
            receiver.HidppDeviceHandle.OfferForPairing(mouse);

            Assert.Equal(HidppDeviceIndex.DEVICE_1, await receiver.Pair());
            Assert.Same(receiver.HidppDeviceHandle, mouse.Parent);
            // Nothing is offered any more, so a second Pair times out.
            await Assert.ThrowsAsync<TimeoutException>(() => receiver.Pair());

            await receiver.Unpair(HidppDeviceIndex.DEVICE_1);
            // After the unpair the slot is empty, and unpairing it again also times out.
            await Assert.ThrowsAsync<TimeoutException>(() => receiver.Unpair(HidppDeviceIndex.DEVICE_1));
        }

        /// <summary>
        /// Fails the test if the predicate is still false after 5000 ms. A case whose true percent
        /// is exactly 50 could never pass a Percent != 50 predicate.
        /// </summary>
        private static Battery Settled(HIDDevice device, Func<Battery, bool> settled)
        {
            var battery = new Battery(device);
            Assert.True(SpinWait.SpinUntil(() => settled(battery), 5000));
            return battery;
        }

        /// <summary>
        /// Whether the battery is removed and whether it is removable are separate arguments. The
        /// removable flag goes to the feature, not into the status.
        /// </summary>
        private static Feature1004 F1004(int percent, Feature1004.BATTERY_WORKFLOW state = Feature1004.BATTERY_WORKFLOW.DISCHARGING, bool removed = false, bool removable = false) =>
            new Feature1004(new Feature1004.BatteryStatus { state_of_charge = percent, charging_status = state, is_battery_removed = removed }, removable);

        private static Feature1001 F1001(int millivolts, Feature1001.BATTERY_INFO state = Feature1001.BATTERY_INFO.DISCHARGING, bool external = false, bool critical = false) =>
            new Feature1001(new Feature1001.BatteryInfo { battery_voltage = millivolts, charge_status = state, ext_power = external, critical = critical });

        private static Feature1000 F1000(int percent, Feature1000.BATTERY_STATUS state = Feature1000.BATTERY_STATUS.DISCHARGING) => new Feature1000(percent, state);

        // J5: the battery is read from 1004 before 1001 before 1000, and later broadcasts follow.
        [Fact]
        public void BatteryPrefers1004Then1001Then1000AndFollowsBroadcasts()
        {
            // All three features are present, and 1004's 80 wins over 1001 and 1000.
            Assert.Equal(80, Settled(Device(F1000(20), F1001(3900), F1004(80)), b => b.Percent != 50).Percent);
            // Without 1004, 1001's 3900 mV gives 66 on this 0xC081 handle, ahead of 1000's 20.
            Assert.Equal(66, Settled(Device(F1000(20), F1001(3900)), b => b.Percent != 50).Percent);
            Feature1000 f1000 = F1000(20);
            // With 1000 alone, 20 percent falls in LOW, since the 1000 cases below give LOW at 29
            // and EMPTY at 9.
            Battery battery = Settled(Device(f1000), b => b.Level == Battery.BATTERY_LEVEL.LOW);

            // The values are asserted without any waiting, so this relies on the broadcast being
            // applied before SetBatteryLevelStatus returns.
            f1000.SetBatteryLevelStatus(95, Feature1000.BATTERY_STATUS.RECHARGING);
            Assert.Equal((Battery.BATTERY_LEVEL.FULL, Battery.CHARGE_STATE.CHARGING), (battery.Level, battery.State));
        }

        /// <summary>
        /// Each percent sits just on one side of a band edge. 1004 has a HIGH band between MEDIUM
        /// and FULL (49 MEDIUM, 89 HIGH, 90 FULL). 1000 goes straight from MEDIUM at 69 to FULL at
        /// 70.
        /// </summary>
        [Theory]
        [InlineData(true, 14, Battery.BATTERY_LEVEL.EMPTY)]
        [InlineData(true, 29, Battery.BATTERY_LEVEL.LOW)]
        [InlineData(true, 49, Battery.BATTERY_LEVEL.MEDIUM)]
        [InlineData(true, 89, Battery.BATTERY_LEVEL.HIGH)]
        [InlineData(true, 90, Battery.BATTERY_LEVEL.FULL)]
        [InlineData(false, 9, Battery.BATTERY_LEVEL.EMPTY)]
        [InlineData(false, 29, Battery.BATTERY_LEVEL.LOW)]
        [InlineData(false, 69, Battery.BATTERY_LEVEL.MEDIUM)]
        [InlineData(false, 70, Battery.BATTERY_LEVEL.FULL)]
        public void BatteryLevelThresholdsOf1004And1000(bool is1004, int percent, Battery.BATTERY_LEVEL level)
        {
            HIDDevice device = is1004 ? Device(F1004(percent)) : Device(F1000(percent));
            Assert.Equal(level, Settled(device, b => b.Level != Battery.BATTERY_LEVEL.UNDEFINED).Level);
        }

        // The voltage curve depends on the product id that InitAsync reads.
        [Theory]
        [InlineData(0xC5A0, 3700, Feature1001.BATTERY_INFO.DISCHARGING, false, false, 19, Battery.BATTERY_LEVEL.LOW)]
        [InlineData(0xC081, 3700, Feature1001.BATTERY_INFO.DISCHARGING, false, false, 24, Battery.BATTERY_LEVEL.LOW)]
        [InlineData(0xC5A0, 3700, Feature1001.BATTERY_INFO.END_OF_CHARGE, true, false, 100, Battery.BATTERY_LEVEL.FULL)]
        [InlineData(0xC5A0, 3700, Feature1001.BATTERY_INFO.DISCHARGING, false, true, 1, Battery.BATTERY_LEVEL.EMPTY)]
        [InlineData(0xC5A0, 3700, Feature1001.BATTERY_INFO.CHARGING, true, true, 19, Battery.BATTERY_LEVEL.LOW)]
        public async Task BatteryPercentFromVoltage(int pid, int millivolts, Feature1001.BATTERY_INFO state, bool external, bool critical, int percent, Battery.BATTERY_LEVEL level)
        {
            // Protocol 1 makes InitAsync keep the handle's product id, as the identity test shows,
            // so pid picks the curve. 3700 mV gives 19 on 0xC5A0 and 24 on 0xC081. END_OF_CHARGE
            // with external power gives 100. Critical while discharging gives 1. Critical while
            // charging keeps 19.
            var device = new HIDDevice(new HidppDevice("d", BaseDeviceType.MOUSE, (ushort)pid, F1001(millivolts, state, external, critical)) { Protocol = new Version(1, 0) }, new CancellationTokenSource());
            await device.InitAsync();

            // Both values must settle, because level and percent may arrive separately.
            Battery battery = Settled(device, b => b.Level != Battery.BATTERY_LEVEL.UNDEFINED && b.Percent != 50);
            Assert.Equal((percent, level), (battery.Percent, battery.Level));
        }

        [Theory]
        [InlineData(Feature1004.BATTERY_WORKFLOW.CHARGING_COMPLETE, true, true, Battery.CHARGE_STATE.CHARGING, true)]
        [InlineData(Feature1004.BATTERY_WORKFLOW.DISCHARGING, true, false, Battery.CHARGE_STATE.DISCHARGING, false)]
        public void BatteryRemovalCountsOnlyOnARemovableBattery(Feature1004.BATTERY_WORKFLOW workflow, bool removed, bool removable, Battery.CHARGE_STATE state, bool shown)
        {
            // The battery is flagged removed in both cases, but removal is shown only when it is
            // removable. The state follows the workflow: CHARGING_COMPLETE reads as CHARGING.
            Feature1004 f1004 = F1004(40, workflow, removed, removable);
            Battery battery = Settled(Device(f1004), b => b.Level != Battery.BATTERY_LEVEL.UNDEFINED);

            // The same status broadcast again is handled on this thread, so every value is in
            // place when it returns.
            f1004.SetStatus(f1004.GetStatus());
            Assert.Equal((state, shown), (battery.State, battery.IsBatteryRemoved));
        }

        /// <summary>
        /// The two clusters share DISABLED, FIXED and the cast value 2, and each has one effect the
        /// other lacks. None of the unshared effects, nor the value 2, appears in the expected ids
        /// below.
        /// </summary>
        private static readonly Feature8071.EFFECT_ID[] Cluster0 = { Feature8071.EFFECT_ID.DISABLED, Feature8071.EFFECT_ID.FIXED, Feature8071.EFFECT_ID.CYCLING, (Feature8071.EFFECT_ID)2 };
        private static readonly Feature8071.EFFECT_ID[] Cluster1 = { Feature8071.EFFECT_ID.DISABLED, Feature8071.EFFECT_ID.FIXED, Feature8071.EFFECT_ID.SNIPE_PULSE_CYAN_PINK, (Feature8071.EFFECT_ID)2 };

        /// <summary>
        /// Options are only filled once Init has been awaited.
        /// </summary>
        private static async Task<Lighting> Lit(HIDDevice device)
        {
            var lighting = new Lighting(device);
            await lighting.Init();
            return lighting;
        }

        // J15: the effects every cluster has, plus the multi-cluster ones, less the unknown ones.
        [Fact]
        public async Task LightingOffersTheEffectsOfAllClustersAndTheMultiClusterOnes()
        {
            // 8070 is present too, yet the result follows 8071's clusters plus its multi-cluster
            // list.
            Lighting lighting = await Lit(Device(new Feature8070(2),
                new Feature8071(new[] { Cluster0, Cluster1 }, new[] { Feature8071.EFFECT_ID.SMOOTH_STAR_BREATHING })));

            // The ids are sorted, so the order in which Options are built is not pinned here,
            // unlike in the 8070 cases.
            Assert.Equal(new[] { 0, 1, 24 }, lighting.Options.Select(o => o.EffectID).OrderBy(id => id));
            Assert.True(lighting.IsSupported);
        }

        [Theory]
        [InlineData(2, 0, new[] { 0, 1, 3, 10 }, true)]
        [InlineData(0, 0, new int[0], false)]
        [InlineData(2, 0x40, new int[0], false)]
        public async Task LightingFallsBackTo8070UnlessItsDescriptorHidesIt(int zones, int options, int[] effects, bool supported)
        {
            var f8070 = new Feature8070(zones);
            // The descriptor value is set before Init, which reads it. With 2 zones, 0x40 gives no
            // options, while 0 gives the four ids in that order.
            f8070.Descr.Options = options;

            Lighting lighting = await Lit(Device(f8070));

            Assert.Equal(effects, lighting.Options.Select(o => o.EffectID));
            Assert.Equal(supported, lighting.IsSupported);
        }

        [Fact]
        public async Task LightingWithOnlyOffIsNotSupported()
        {
            // One cluster that offers only DISABLED, and no multi-cluster effects, leaves a single
            // option. An offer of just off does not count as support.
            Lighting lighting = await Lit(Device(new Feature8071(new[] { new[] { Feature8071.EFFECT_ID.DISABLED } }, new Feature8071.EFFECT_ID[0])));

            Assert.Equal(new[] { 0 }, lighting.Options.Select(o => o.EffectID));
            Assert.False(lighting.IsSupported);
        }

        [Fact]
        public async Task LightingIsNotOfferedOnExcludedProducts()
        {
            // InitAsync runs first so the device's identity is known to Lighting. This non-legacy
            // mouse has 8071 clusters, so the empty Options come from the identity alone.
            HIDDevice device = new HIDDevice(SimulatedDevices.CreateMouse("m", 0xC5A0, 0x4074000000000000, "Mouse"), new CancellationTokenSource());
            await device.InitAsync();

            Assert.Empty((await Lit(device)).Options);
        }
    }
}
