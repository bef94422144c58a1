// Stand-in for the device maker's HID++ library: packs effect parameters into the raw bytes an effect carries.
using System.Drawing;

namespace logi.hidppio
{
    internal static class EffectBytes
    {
        /// <summary>The number of parameter bytes every effect carries.</summary>
        internal const int Length = 10;

        internal static Color GetColor(byte[] p, int offset)
        {
            return Color.FromArgb(p[offset], p[offset + 1], p[offset + 2]);
        }

        internal static void SetColor(byte[] p, int offset, Color color)
        {
            p[offset] = color.R;
            p[offset + 1] = color.G;
            p[offset + 2] = color.B;
        }

        internal static void SetWord(byte[] p, int offset, int value)
        {
            p[offset] = (byte)(value >> 8);
            p[offset + 1] = (byte)value;
        }
    }
}
