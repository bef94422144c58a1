/*
 * Builds one shared, lazily unchangeable lookup between HID usages, PS/2-style scan codes and
 * display names for keys. A static list of entries, each tagged with a subclass that decides how
 * its name is shown, is turned by the private constructor into two dictionaries: one keyed by
 * page-qualified HID usage and one keyed by scan code. Callers reach both through the single
 * instance created in the static constructor, then call GetLocalizedKeyName on the entry they
 * find. Naming relies on InterceptKeys for scan-code translation and on the project's resource
 * strings for localized names.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// Lookup tables between HID usages, keyboard scan codes and key names.
    /// </summary>
    public sealed class HIDConsumerDevice
    {
        #region singleton class

        /// <summary>
        /// Assigned once in the static constructor, so every access to Instance returns the same
        /// object whose dictionaries were filled from the same table.
        /// </summary>
        static readonly HIDConsumerDevice _instance;

        /// <summary>
        /// The runtime runs a static constructor once, before the first use of the type, so the
        /// instance and its dictionaries exist by the time Instance is first read.
        /// </summary>
        static HIDConsumerDevice()
        {
            _instance = new HIDConsumerDevice();
        }

        /// <summary>
        /// The singleton class instance.
        /// </summary>
        public static HIDConsumerDevice Instance
        {
            // Returns the already built instance; there is no lazy creation or locking here
            // because the static constructor has done the work.
            get { return _instance; }
        }

        #endregion // singleton class

        /// <summary>
        /// One row of the lookup table: a display name, a HID usage page, a usage code within that
        /// page, and the matching scan code; subclasses only change how GetLocalizedKeyName builds
        /// its text.
        /// </summary>
        public class HIDScanCode
        {
            /// <summary>
            /// Depending on the subclass this is shown as is, used as a resource key, or ignored in
            /// favour of a name derived from ScanCode.
            /// </summary>
            public string KeyName { get; set; }
            /// <summary>
            /// Combined with HIDCode by the singleton's constructor into the HidCode dictionary
            /// key, so changing it after construction does not move the entry in that dictionary.
            /// </summary>
            public int HIDPage { get; set; }
            public int HIDCode { get; set; }
            /// <summary>
            /// Values above 0xff hold a prefix byte in the high byte, for example 0xe05e for the
            /// power key, while single-byte codes such as 0x1e stand alone; this whole value is the
            /// ScanCode dictionary key.
            /// </summary>
            public int ScanCode { get; set; }

            public HIDScanCode(string keyName, int hidPage, int hidCode, int scanCode)
            {
                KeyName = keyName;
                HIDPage = hidPage;
                HIDCode = hidCode;
                ScanCode = scanCode;
            }

            /// <summary>
            /// Base naming uses the fixed KeyName; entries created directly as HIDScanCode, such as
            /// the keypad and modifier keys, show their table text unchanged.
            /// </summary>
            public virtual string GetLocalizedKeyName()
            {
                // Usages 0x04 to 0x1d are the letter keys, whose names have the form "a A";
                // skipping the first two characters turns "a A" into "A".
                if (HIDCode > 3 && HIDCode < 30)
                    return KeyName.Substring(2); // drop the lower case letter
                return KeyName;
            }
        }

        /// <summary>
        /// Entry whose name is computed from the scan code at call time, so the text follows
        /// whatever InterceptKeys reports for the key rather than the fixed table text.
        /// </summary>
        public class ConvertedHIDScanCode : HIDScanCode
        {
            public ConvertedHIDScanCode(string keyName, int hidPage, int hidCode, int scanCode) :
                base(keyName, hidPage, hidCode, scanCode)
            {
            }

            /// <summary>
            /// Asks InterceptKeys for the key and for its unshifted and shifted characters, then
            /// picks the shortest useful form; the table text in KeyName is never returned here.
            /// </summary>
            public override string GetLocalizedKeyName()
            {
                // The scan code goes through a Key value first because the character lookups below
                // take a Key, not a scan code.
                System.Windows.Input.Key key = InterceptKeys.TranslateScanCodeIntoKey(this.ScanCode);
                // The second call below passes true to request the shifted character; comparing
                // both strings decides which form is shown.
                string normal = InterceptKeys.TranslateVirtualKeyIntoChar(key).ToString();
                string shifted = InterceptKeys.TranslateVirtualKeyIntoChar(key, true).ToString();
                if (normal == shifted)
                    return normal; // punctuation
                if (shifted == "")
                    return normal; // Enter, Esc...
                // Letters use the same 4 to 29 usage range as the base class; for them only the
                // shifted character is shown, giving one capital letter instead of a lower and
                // upper pair.
                if (this.HIDCode > 3 && this.HIDCode < 30)
                    return shifted; // A-Z
                // Any other key with two different characters is shown as the pair separated by a
                // space, for example a digit followed by its shifted symbol, the same layout used
                // in the table names such as "1 !".
                return normal + " " + shifted;
            }            
        }

        /// <summary>
        /// Entry whose shown name is the name of the Key value for its scan code; its KeyName is
        /// kept only as table text.
        /// </summary>
        public class SystemHIDScanCode : HIDScanCode
        {
            public SystemHIDScanCode(string keyName, int hidPage, int hidCode, int scanCode) :
                base(keyName, hidPage, hidCode, scanCode)
            {
            }

            public override string GetLocalizedKeyName()
            {
                // Converting the Key value with ToString gives the enumeration member name, so the
                // result is an identifier-style name rather than a character or a resource string.
                return InterceptKeys.TranslateScanCodeIntoKey(this.ScanCode).ToString();
            }
        }

        /// <summary>
        /// Entry whose KeyName is a resource key, such as "Action_Consumer_Key_Mute", rather than
        /// text meant for display.
        /// </summary>
        public class LocalizedHIDScanCode : HIDScanCode
        {
            public LocalizedHIDScanCode(string keyName, int hidPage, int hidCode, int scanCode) :
                base(keyName, hidPage, hidCode, scanCode)
            {
            }

            /// <summary>
            /// Return localized key name if available
            /// </summary>
            public override string GetLocalizedKeyName()
            {
                // ResourceManager.GetString returns null when no resource with that name exists
                // for the current UI culture or its fallbacks, which is what the next check tests.
                string text = Properties.Resources.ResourceManager.GetString(this.KeyName);
                if (text != null)
                    return text;
                // Falling back to the resource key keeps the method from returning null, so a
                // missing translation shows the raw key name instead of an empty label.
                return KeyName;
            }            
        }

        /// <summary>
        /// The source table read once by the constructor: entries are grouped by usage page 1, 7
        /// and 0xC, and the order matters because later rows overwrite earlier ones in the
        /// dictionaries built from it. Some rows share values on purpose or not: the two "\\ |"
        /// rows share scan code 0x2b, Break and Pause share usage 0x48, Power and Keyboard Power
        /// share scan code 0xe05e, and F24 and Lang 5 share scan code 0x76.
        /// </summary>
        public readonly List<HIDScanCode> _data = new List<HIDScanCode>()
        {
            new LocalizedHIDScanCode("Action_Consumer_Key_Power",           1,  0x81, 0xe05e),
            new LocalizedHIDScanCode("Action_Consumer_Key_Sleep",           1,  0x82, 0xe05f),
            new SystemHIDScanCode   ("System Wake",                         1,  0x83, 0xe063),

            new SystemHIDScanCode   ("Overrun Error",                       0x7,    0x01,   0xff),
            new SystemHIDScanCode   ("POST Fail",                           0x7,    0x02,   0xfc),
            new ConvertedHIDScanCode("a A",                                 0x7,    0x04,   0x1e),
            new ConvertedHIDScanCode("b B",                                 0x7,    0x05,   0x30),
            new ConvertedHIDScanCode("c C",                                 0x7,    0x06,   0x2e),
            new ConvertedHIDScanCode("d D",                                 0x7,    0x07,   0x20),
            new ConvertedHIDScanCode("e E",                                 0x7,    0x08,   0x12),
            new ConvertedHIDScanCode("f F",                                 0x7,    0x09,   0x21),
            new ConvertedHIDScanCode("g G",                                 0x7,    0x0a,   0x22),
            new ConvertedHIDScanCode("h H",                                 0x7,    0x0b,   0x23),
            new ConvertedHIDScanCode("i I",                                 0x7,    0x0c,   0x17),
            new ConvertedHIDScanCode("j J",                                 0x7,    0x0d,   0x24),
            new ConvertedHIDScanCode("k K",                                 0x7,    0x0e,   0x25),
            new ConvertedHIDScanCode("l L",                                 0x7,    0x0f,   0x26),
            new ConvertedHIDScanCode("m M",                                 0x7,    0x10,   0x32),
            new ConvertedHIDScanCode("n N",                                 0x7,    0x11,   0x31),
            new ConvertedHIDScanCode("o O",                                 0x7,    0x12,   0x18),
            new ConvertedHIDScanCode("p P",                                 0x7,    0x13,   0x19),
            new ConvertedHIDScanCode("q Q",                                 0x7,    0x14,   0x10),
            new ConvertedHIDScanCode("r R",                                 0x7,    0x15,   0x13),
            new ConvertedHIDScanCode("s S",                                 0x7,    0x16,   0x1f),
            new ConvertedHIDScanCode("t T",                                 0x7,    0x17,   0x14),
            new ConvertedHIDScanCode("u U",                                 0x7,    0x18,   0x16),
            new ConvertedHIDScanCode("v V",                                 0x7,    0x19,   0x2f),
            new ConvertedHIDScanCode("w W",                                 0x7,    0x1a,   0x11),
            new ConvertedHIDScanCode("x X",                                 0x7,    0x1b,   0x2d),
            new ConvertedHIDScanCode("y Y",                                 0x7,    0x1c,   0x15),
            new ConvertedHIDScanCode("z Z",                                 0x7,    0x1d,   0x2c),
            new ConvertedHIDScanCode("1 !",                                 0x7,    0x1e,   0x02),
            new ConvertedHIDScanCode("2 @",                                 0x7,    0x1f,   0x03),
            new ConvertedHIDScanCode("3 #",                                 0x7,    0x20,   0x04),
            new ConvertedHIDScanCode("4 $",                                 0x7,    0x21,   0x05),
            new ConvertedHIDScanCode("5 %",                                 0x7,    0x22,   0x06),
            new ConvertedHIDScanCode("6 ^",                                 0x7,    0x23,   0x07),
            new ConvertedHIDScanCode("7 &",                                 0x7,    0x24,   0x08),
            new ConvertedHIDScanCode("8 *",                                 0x7,    0x25,   0x09),
            new ConvertedHIDScanCode("9 (",                                 0x7,    0x26,   0x0a),
            new ConvertedHIDScanCode("0 )",                                 0x7,    0x27,   0x0b),
            new SystemHIDScanCode   ("Return",                              0x7,    0x28,   0x1c),
            new SystemHIDScanCode   ("Escape",                              0x7,    0x29,   0x01),
            new SystemHIDScanCode   ("Backspace",                           0x7,    0x2a,   0x0e),
            new SystemHIDScanCode   ("Tab",                                 0x7,    0x2b,   0x0f),
            new SystemHIDScanCode   ("Space",                               0x7,    0x2c,   0x39),
            new ConvertedHIDScanCode("- _",                                 0x7,    0x2d,   0x0c),
            new ConvertedHIDScanCode("= +",                                 0x7,    0x2e,   0x0d),
            new ConvertedHIDScanCode("[ {",                                 0x7,    0x2f,   0x1a),
            new ConvertedHIDScanCode("] }",                                 0x7,    0x30,   0x1b),
            new ConvertedHIDScanCode("\\ |",                                0x7,    0x31,   0x2b),
            new ConvertedHIDScanCode("\\ |",                                0x7,    0x32,   0x2b),
            new ConvertedHIDScanCode("; :",                                 0x7,    0x33,   0x27),
            new ConvertedHIDScanCode("' \"",                                0x7,    0x34,   0x28),
            new ConvertedHIDScanCode("` ~",                                 0x7,    0x35,   0x29),
            new ConvertedHIDScanCode(", <",                                 0x7,    0x36,   0x33),
            new ConvertedHIDScanCode(". >",                                 0x7,    0x37,   0x34),
            new ConvertedHIDScanCode("/ ?",                                 0x7,    0x38,   0x35),
            new SystemHIDScanCode   ("Caps Lock",                           0x7,    0x39,   0x3a),
            new SystemHIDScanCode   ("F1",                                  0x7,    0x3a,   0x3b),
            new SystemHIDScanCode   ("F2",                                  0x7,    0x3b,   0x3c),
            new SystemHIDScanCode   ("F3",                                  0x7,    0x3c,   0x3d),
            new SystemHIDScanCode   ("F4",                                  0x7,    0x3d,   0x3e),
            new SystemHIDScanCode   ("F5",                                  0x7,    0x3e,   0x3f),
            new SystemHIDScanCode   ("F6",                                  0x7,    0x3f,   0x40),
            new SystemHIDScanCode   ("F7",                                  0x7,    0x40,   0x41),
            new SystemHIDScanCode   ("F8",                                  0x7,    0x41,   0x42),
            new SystemHIDScanCode   ("F9",                                  0x7,    0x42,   0x43),
            new SystemHIDScanCode   ("F10",                                 0x7,    0x43,   0x44),
            new SystemHIDScanCode   ("F11",                                 0x7,    0x44,   0x57),
            new SystemHIDScanCode   ("F12",                                 0x7,    0x45,   0x58),
            new LocalizedHIDScanCode("Action_Consumer_Key_Print_Screen",    0x7,    0x46,   0xe037),
            new SystemHIDScanCode   ("Scroll Lock",                         0x7,    0x47,   0x46),
            new LocalizedHIDScanCode("Action_Consumer_Key_System_Break",    0x7,    0x48,   0xe046),
            new LocalizedHIDScanCode("Action_Consumer_Key_System_Pause",    0x7,    0x48,   0xe11d),
            new SystemHIDScanCode   ("Insert",                              0x7,    0x49,   0xe052),
            new SystemHIDScanCode   ("Home",                                0x7,    0x4a,   0xe047),
            new LocalizedHIDScanCode("Action_Consumer_Key_Page_Up",         0x7,    0x4b,   0xe049),
            new SystemHIDScanCode   ("Delete",                              0x7,    0x4c,   0xe053),
            new SystemHIDScanCode   ("End",                                 0x7,    0x4d,   0xe04f),
            new LocalizedHIDScanCode("Action_Consumer_Key_Page_Down",       0x7,    0x4e,   0xe051),
            new SystemHIDScanCode   ("Right Arrow",                         0x7,    0x4f,   0xe04d),
            new SystemHIDScanCode   ("Left Arrow",                          0x7,    0x50,   0xe04b),
            new SystemHIDScanCode   ("Down Arrow",                          0x7,    0x51,   0xe050),
            new SystemHIDScanCode   ("Up Arrow",                            0x7,    0x52,   0xe048),
            new SystemHIDScanCode   ("Num Lock",                            0x7,    0x53,   0x45),
            new HIDScanCode         ("Keypad /",                            0x7,    0x54,   0xe035),
            new HIDScanCode         ("Keypad *",                            0x7,    0x55,   0x37),
            new HIDScanCode         ("Keypad -",                            0x7,    0x56,   0x4a),
            new HIDScanCode         ("Keypad +",                            0x7,    0x57,   0x4e),
            new HIDScanCode         ("Keypad Enter",                        0x7,    0x58,   0xe01c),
            new HIDScanCode         ("Keypad 1 End",                        0x7,    0x59,   0x4f),
            new HIDScanCode         ("Keypad 2 Down",                       0x7,    0x5a,   0x50),
            new HIDScanCode         ("Keypad 3 PageDn",                     0x7,    0x5b,   0x51),
            new HIDScanCode         ("Keypad 4 Left",                       0x7,    0x5c,   0x4b),
            new HIDScanCode         ("Keypad 5",                            0x7,    0x5d,   0x4c),
            new HIDScanCode         ("Keypad 6 Right",                      0x7,    0x5e,   0x4d),
            new HIDScanCode         ("Keypad 7 Home",                       0x7,    0x5f,   0x47),
            new HIDScanCode         ("Keypad 8 Up",                         0x7,    0x60,   0x48),
            new HIDScanCode         ("Keypad 9 PageUp",                     0x7,    0x61,   0x49),
            new HIDScanCode         ("Keypad 0 Insert",                     0x7,    0x62,   0x52),
            new HIDScanCode         ("Keypad . Delete",                     0x7,    0x63,   0x53),
            new SystemHIDScanCode   ("Europe 2",                            0x7,    0x64,   0x56),
            new SystemHIDScanCode   ("App",                                 0x7,    0x65,   0xe05d),
            new SystemHIDScanCode   ("Keyboard Power",                      0x7,    0x66,   0xe05e),
            new HIDScanCode         ("Keypad =",                            0x7,    0x67,   0x59),
            new SystemHIDScanCode   ("F13",                                 0x7,    0x68,   0x64),
            new SystemHIDScanCode   ("F14",                                 0x7,    0x69,   0x65),
            new SystemHIDScanCode   ("F15",                                 0x7,    0x6A,   0x66),
            new SystemHIDScanCode   ("F16",                                 0x7,    0x6B,   0x67),
            new SystemHIDScanCode   ("F17",                                 0x7,    0x6C,   0x68),
            new SystemHIDScanCode   ("F18",                                 0x7,    0x6D,   0x69),
            new SystemHIDScanCode   ("F19",                                 0x7,    0x6E,   0x6a),
            new SystemHIDScanCode   ("F20",                                 0x7,    0x6F,   0x6b),
            new SystemHIDScanCode   ("F21",                                 0x7,    0x70,   0x6c),
            new SystemHIDScanCode   ("F22",                                 0x7,    0x71,   0x6d),
            new SystemHIDScanCode   ("F23",                                 0x7,    0x72,   0x6e),
            new SystemHIDScanCode   ("F24",                                 0x7,    0x73,   0x76),

            new SystemHIDScanCode   ("Keypad , (Brazilian Keypad .)",       0x7,    0x85,   0x7e),

            new SystemHIDScanCode   ("Keyboard Int'l 1 ろ (Ro)",              0x7,    0x87,   0x73),
            new SystemHIDScanCode   ("Keyboard Intl'2 かかかか ひひひか ロロロ字 (Katakana/Hiragana)",                                          0x7,    0x88,   0x70),
            new SystemHIDScanCode   ("Keyboard Int'l 2 ¥ (Yen)",               0x7,    0x89,   0x7d),
            new SystemHIDScanCode   ("Keyboard Int'l 4 前前前 変変 次前前 ( ) 全前前 (Henkan)",                                          0x7,    0x8a,   0x79),
            new SystemHIDScanCode   ("Keyboard Int'l 5 無変変 (Muhenkan)",            0x7,    0x8b,   0x7b),
            new SystemHIDScanCode   ("Keyboard Int'l 6 (PC9800 Keypad , )",          0x7,    0x8c,   0x5c),
            new SystemHIDScanCode   ("Keyboard Lang 1 한옝/ (Hanguel/English)",0x7,    0x90,   0xf2),
            new SystemHIDScanCode   ("Keyboard Lang 2 한한 (Hanja)",                   0x7,    0x91,   0xf1),
            new SystemHIDScanCode   ("Keyboard Lang 3 かかかか (Katakana)",              0x7,    0x92,   0x78),
            new SystemHIDScanCode   ("Keyboard Lang 4 ひひひか (Hiragana)",              0x7,    0x93,   0x77),
            new SystemHIDScanCode   ("Keyboard Lang 5 半半全半/ (Zenkaku/Hankaku)",       0x7,    0x94,   0x76),

            new HIDScanCode         ("Left Control",                        0x7,    0xe0,   0x1d),
            new HIDScanCode         ("Left Shift",                          0x7,    0xe1,   0x2a),
            new HIDScanCode         ("Left Alt",                            0x7,    0xe2,   0x38),
            new HIDScanCode         ("Left Win",                            0x7,    0xe3,   0xe05b),
            new HIDScanCode         ("Right Control",                       0x7,    0xe4,   0xe01d),
            new HIDScanCode         ("Right Shift",                         0x7,    0xe5,   0xe036),
            new HIDScanCode         ("Right Alt",                           0x7,    0xe6,   0xe038),
            new HIDScanCode         ("Right Win",                           0x7,    0xe7,   0xe05c),

            new LocalizedHIDScanCode("Action_Consumer_Key_Next_Track",      0xc,    0xb5,   0xe019),
            new LocalizedHIDScanCode("Action_Consumer_Key_Previous_Track",  0xc,    0xb6,   0xe010),
            new SystemHIDScanCode   ("Stop",                                0xc,    0xb7,   0xe024),

            new LocalizedHIDScanCode("Action_Consumer_Key_Play_Pause",      0xc,    0xcd,   0xe022),
            new LocalizedHIDScanCode("Action_Consumer_Key_Mute",            0xc,    0xe2,   0xe020),
            new LocalizedHIDScanCode("Action_Consumer_Key_Volume_Up",       0xc,    0xe9,   0xe030),
            new LocalizedHIDScanCode("Action_Consumer_Key_Volume_Down",     0xc,    0xea,   0xe02e),

            new SystemHIDScanCode   ("Media Select",                        0xc,    0x183,  0xe06d),
            new SystemHIDScanCode   ("Mail",                                0xc,    0x18a,  0xe06c),
            new SystemHIDScanCode   ("Calculator",                          0xc,    0x192,  0xe021),
            new SystemHIDScanCode   ("My Computer",                         0xc,    0x194,  0xe06b),
            new SystemHIDScanCode   ("WWW Search",                          0xc,    0x221,  0xe065),
            new SystemHIDScanCode   ("WWW Home",                            0xc,    0x223,  0xe032),
            new SystemHIDScanCode   ("WWW Back",                            0xc,    0x224,  0xe06a),
            new SystemHIDScanCode   ("WWW Forward",                         0xc,    0x225,  0xe069),
            new SystemHIDScanCode   ("WWW Stop",                            0xc,    0x226,  0xe068),
            new SystemHIDScanCode   ("WWW Refresh",                         0xc,    0x227,  0xe067),
            new SystemHIDScanCode   ("WWW Favorites",                       0xc,    0x22a,  0xe066)
        };

        /// <summary>
        /// Holds two kinds of keys: a page-qualified key (page &lt;&lt; 8) | code for every entry,
        /// and for pages 1 and 0xC also the bare usage code when that number is not yet taken.
        /// </summary>
        public readonly Dictionary<int, HIDScanCode> HidCode;   // dictionary of HID usage to key description
        /// <summary>
        /// Each scan code maps to the last table row carrying it, so for 0x2b the second "\\ |" row
        /// (usage 0x32) wins, and for 0xe05e the "Keyboard Power" row wins over the page 1 power
        /// row.
        /// </summary>
        public readonly Dictionary<int, HIDScanCode> ScanCode;  // dictionary of scan code to key description

        /// <summary>
        /// Pages whose usages are also reachable without the page prefix in HidCode; the keyboard
        /// page 7 is not one of them.
        /// </summary>
        const int HidPageGenericDesktop = 0x1;
        const int HidPageConsumer = 0xC;

        // private constructor for the singleton
        private HIDConsumerDevice()
        {
            // set up data access dictionary recognized scan codes
            HidCode = new Dictionary<int, HIDScanCode>();
            // Both dictionaries are filled in a single pass over _data, so after the constructor
            // they reflect the table as it was at that moment; later edits to the public list or
            // its entries are not seen.
            ScanCode = new Dictionary<int, HIDScanCode>();
            // Rows are visited in list order; this order decides every duplicate-key outcome
            // described below.
            foreach (HIDScanCode hsc in _data)
            {
                // Shifting the page by eight bits places it above the usage byte, so keyboard "a
                // A" (page 0x7, usage 0x04) becomes 0x704 and Next Track (page 0xC, usage 0xb5)
                // becomes 0xCB5. The indexer overwrites, so Break and Pause, both 0x748, leave the
                // later Pause row under that key.
                HidCode[(hsc.HIDPage << 8) | hsc.HIDCode] = hsc;
                // Indexer assignment rather than Add means a repeated scan code replaces the
                // earlier row instead of throwing; for 0x76, the Lang 5 row replaces F24.
                ScanCode[hsc.ScanCode] = hsc;
                // Only generic-desktop and consumer entries get a second, page-less key, letting a
                // caller look them up by usage code alone.
                if (hsc.HIDPage == HidPageConsumer || hsc.HIDPage == HidPageGenericDesktop)
                {
                    // The check keeps the first row that claims a number, whether it came from a
                    // page-qualified key or an earlier bare one. For example, Media Select's bare
                    // usage 0x183 is already present as System Wake's qualified key (1 << 8) |
                    // 0x83, which was added earlier, so 0x183 stays mapped to System Wake.
                    if (!HidCode.ContainsKey(hsc.HIDCode))
                    {
                        // Added only after the qualified key above, so each page 1 or 0xC entry is
                        // always reachable by its qualified key even when its bare key is skipped.
                        HidCode[hsc.HIDCode] = hsc;
                    }
                }
            }
        }
    }
}
