// Stand-in for the device maker's HID++ library: the ids of the components an onboard profile can hold.
namespace logi.hidppio.onboard_profiles
{
    /// <summary>
    /// A component of an onboard profile. The extended button assignments come in blocks 0x0100
    /// apart, from the 2_0 block to the 4_3 block; block + 1 to block + 3 are single buttons.
    /// </summary>
    public enum ComponentId
    {
        logo = 0x0001,
        side = 0x0002,
        logo_power_save = 0x0003,
        side_power_save = 0x0004,
        cluster_0_active = 0x0005,
        cluster_1_active = 0x0006,
        cluster_0_passive = 0x0007,
        cluster_1_passive = 0x0008,
        lighting_flag = 0x0009,
        button_group_0 = 0x0010,
        xml_extended_button_assignments_2_0 = 0x1000,
        xml_extended_button_assignments_4_3 = 0x1200,
    }

    /// <summary>A property value an onboard profile may carry.</summary>
    public enum ProfileProperty
    {
        g522_workaround = 1,
    }

    /// <summary>How a button-group slot is assigned; NONE means the slot has no assignment.</summary>
    public enum ModePercentage
    {
        NONE = 0,
        MODE = 1,
        PERCENTAGE = 2,
    }
}
