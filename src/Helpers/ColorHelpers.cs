/*
 * Converts WPF colors to and from HSL and HSV, and samples a gradient at any offset. The forward
 * conversions scale each channel to 0..1, choose the hue sector from whichever channel is largest,
 * and truncate hue to whole degrees. The reverse conversions round back to bytes, so a round trip
 * can drift by a degree or a channel step. HSLtoColor uses GetColorComponent for each channel,
 * while HSVtoColor works out its six sectors inline.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OnboardMemoryManager.Helpers
{
    public static class ColorHelpers
    {
        /// <summary>
        /// Hue is in whole degrees, and saturation and lightness are fractions from 0 to 1. The
        /// parameterless constructor leaves all three at zero.
        /// </summary>
        public class HSL
        {
            public int H;
            public double S, L;

            public HSL(int h, double s, double l)
            {
                this.H = h;
                this.S = s;
                this.L = l;
            }

            public HSL()
            {
            }
        }

        /// <summary>
        /// Same layout as HSL, with value (the largest channel fraction) in place of lightness.
        /// </summary>
        public class HSV
        {
            public int H;
            public double S, V;

            public HSV(int h, double s, double v)
            {
                this.H = h;
                this.S = s;
                this.V = v;
            }

            public HSV()
            {
            }
        }

        /// <summary>
        /// For orange (255,128,0), max is 1 and min is 0, so L is 0.5 and S is 1. Red is largest,
        /// so hue is 0.502/6 = 0.0837 turns, truncated to 30 degrees.
        /// </summary>
        public static HSL ColortoHSL(Color color)
        {
            byte binR = color.R;
            byte binG = color.G;
            byte binB = color.B;

            double dblR = binR / 255f;
            double dblG = binG / 255f;
            double dblB = binB / 255f;

            double temp1;

            double dblMin = Math.Min(Math.Min(dblR, dblG), dblB);
            double dblMax = Math.Max(Math.Max(dblR, dblG), dblB);
            double delta = dblMax - dblMin;

            HSL hsl = new HSL();

            hsl.L = (dblMax + dblMin) / 2;

            // Grays have no spread between channels, so H and S keep their default of zero and
            // only L is set.
            if (delta != 0)
            {
                hsl.S = hsl.L <= (1.0 / 2.0) ? delta / (dblMax + dblMin) : delta / (2 - dblMax - dblMin);

                if (dblR == dblMax)
                {
                    temp1 = (dblG - dblB) / 6 / delta;
                }
                else if (dblG == dblMax)
                {
                    temp1 = (1f / 3f) + (dblB - dblR) / 6 / delta;
                }
                else
                {
                    temp1 = (2f / 3f) + (dblR - dblG) / 6 / delta;
                }

                // The red sector gives negative turns when blue exceeds green; adding one turn
                // wraps the value into 0..1.
                if (temp1 < 0)
                {
                    temp1 = temp1 + 1;
                }

                if (temp1 > 1)
                {
                    temp1 = temp1 - 1;
                }

                hsl.H = (int)(temp1 * 360);
            }

            return hsl;
        }

        public static HSV ColortoHSV(Color color)
        {
            double H;

            double dblR = color.R / 255f;
            double dblG = color.G / 255f;
            double dblB = color.B / 255f;

            double dblMin = Math.Min(Math.Min(dblR, dblG), dblB);
            double dblMax = Math.Max(Math.Max(dblR, dblG), dblB);

            double delta = dblMax - dblMin;

            H = 0;

            if (delta != 0)
            {

                if (dblR == dblMax)
                {
                    H = ((dblG - dblB) / 6 / delta);
                }
                else
                {
                    if (dblG == dblMax)
                    {
                        H = ((1f / 3f) + (dblB - dblR) / 6 / delta);
                    }
                    else
                    {
                        H = ((2f / 3f) + (dblR - dblG) / 6 / delta);
                    }
                }

                if (H < 0)
                {
                    H += 1;
                }

                if (H > 1)
                {
                    H -= 1;
                }
            }

            // Black has no defined saturation, so it is set to zero here instead of dividing by
            // zero.
            double S = (dblMax == 0) ? 0 : 1.0 - (1.0 * dblMin / dblMax);
            double V = dblMax;

            return new HSV((int)(H * 360), S, V);
        }

        /// <summary>
        /// For HSL(0, 1, 0.5), temp2 is 0.5 + 1 − 0.5 = 1 and temp1 is 0. Red samples a third of a
        /// turn ahead and gets 1, green at 0 gets 0, and blue wraps from −1/3 to 2/3 and gets 0,
        /// giving pure red.
        /// </summary>
        public static Color HSLtoColor(HSL hsl)
        {
            double R = 0;
            double G = 0;
            double B = 0;

            double dblH = (double)hsl.H / 360;
            double S = hsl.S;
            double dblL = hsl.L;

            // Zero lightness leaves all channels at zero, which gives black whatever H and S are.
            if (dblL != 0)
            {
                if (S == 0)
                {
                    B = dblL;
                    G = dblL;
                    R = dblL;
                }
                else
                {
                    double temp2;

                    if (dblL < 0.5)
                    {
                        temp2 = dblL * (1.0 + S);
                    }
                    else
                    {
                        temp2 = (dblL + S) - (dblL * S);
                    }

                    double temp1 = 2.0 * dblL - temp2;

                    R = GetColorComponent(temp1, temp2, dblH + 1.0 / 3.0);
                    G = GetColorComponent(temp1, temp2, dblH);
                    B = GetColorComponent(temp1, temp2, dblH - 1.0 / 3.0);
                }
            }

            // Midpoints round up before the byte cast, so 0.5 × 255 = 127.5 becomes 128.
            R = Math.Round(R * 255, MidpointRounding.AwayFromZero);
            G = Math.Round(G * 255, MidpointRounding.AwayFromZero);
            B = Math.Round(B * 255, MidpointRounding.AwayFromZero);

            return Color.FromRgb((byte)R, (byte)G, (byte)B);
        }

        /// <summary>
        /// For H 90, S 1, V 1: the sector is 1 and the fraction is 0.5, so v is 255, p is 0 and q
        /// is 127.5. Convert.ToByte rounds q to the even 128, giving (128,255,0).
        /// </summary>
        public static Color HSVtoColor(HSV hsv)
        {
            double H = hsv.H;
            // The modulo folds a hue of 360 back into sector 0.
            int i = Convert.ToInt32(Math.Floor(H / 60)) % 6;
            double f = H / 60 - Math.Floor(H / 60);
            double S = hsv.S;
            double V = hsv.V * 255;

            // Convert.ToByte rounds halves to the nearest even number and throws OverflowException
            // outside 0..255, so S and V must stay within 0..1.
            byte v = (Convert.ToByte(V));
            byte p = Convert.ToByte((V * (1 - S)));
            byte q = Convert.ToByte((V * (1 - f * S)));
            byte t = Convert.ToByte((V * (1 - (1 - f) * S)));

            if (i == 0)
            {
                return Color.FromArgb(255, v, t, p);
            }
            else if (i == 1)
            {
                return Color.FromArgb(255, q, v, p);
            }
            else if (i == 2)
            {
                return Color.FromArgb(255, p, v, t);
            }
            else if (i == 3)
            {
                return Color.FromArgb(255, p, q, v);
            }
            else if (i == 4)
            {
                return Color.FromArgb(255, t, p, v);
            }
            else
            {
                return Color.FromArgb(255, v, p, q);
            }

        }

        /// <summary>
        /// Returns one HSL channel. temp3 is wrapped once into 0..1. The channel then rises from
        /// temp1 to temp2 over the first sixth of a turn, holds at temp2 until half, falls back
        /// until two thirds, and stays at temp1 after that.
        /// </summary>
        private static double GetColorComponent(double temp1, double temp2, double temp3)
        {
            if (temp3 < 0)
            {
                temp3 = temp3 + 1.0;
            }
            else if (temp3 > 1)
            {
                temp3 = temp3 - 1.0;
            }

            if (temp3 < 1.0 / 6.0)
            {
                return (temp1 + (temp2 - temp1) * 6.0 * temp3);
            }
            else if (temp3 < 0.5)
            {
                return (temp2);
            }
            else if (temp3 < 2.0 / 3.0)
            {
                return (temp1 + ((temp2 - temp1) * ((2.0 / 3.0) - temp3) * 6.0));
            }
            else
            {
                return (temp1);
            }
        }

        /// <summary>
        /// Returns the color a gradient shows at offset by interpolating each scRGB channel, alpha
        /// included, linearly between the nearest stops on either side. With black at 0 and white
        /// at 1, offset 0.25 gives ScR, ScG and ScB of 0.25 and full alpha.
        /// </summary>
        public static Color GetRelativeColor(GradientStopCollection gsc, double offset)
        {
            //Gradient stop for this exact offset
            GradientStop k = gsc.SingleOrDefault(f => f.Offset == offset);
            // An exact match is returned unchanged; SingleOrDefault throws if two stops share this
            // offset.
            if (k != null)
            {
                return k.Color;
            }
            else
            {
                // The search starts from the outermost stops; Min throws on an empty collection.
                GradientStop gs = gsc.Where(w => w.Offset == gsc.Min(m => m.Offset)).First();
                GradientStop ge = gsc.Where(w => w.Offset == gsc.Max(m => m.Offset)).First();

                // Each pass narrows gs to the highest offset below the target and ge to the lowest
                // offset above it.
                foreach (GradientStop g in gsc)
                {
                    if (g.Offset < offset)
                    {
                        if (g.Offset > gs.Offset)
                        {
                            gs = g;
                        }
                    }

                    if (g.Offset > offset)
                    {
                        if (g.Offset < ge.Offset)
                        {
                            ge = g;
                        }
                    }
                }

                return (new Color
                {
                    ScA = (float)((((offset - gs.Offset) * (ge.Color.ScA - gs.Color.ScA)) / (ge.Offset - gs.Offset)) + gs.Color.ScA),
                    ScR = (float)((((offset - gs.Offset) * (ge.Color.ScR - gs.Color.ScR)) / (ge.Offset - gs.Offset)) + gs.Color.ScR),
                    ScG = (float)((((offset - gs.Offset) * (ge.Color.ScG - gs.Color.ScG)) / (ge.Offset - gs.Offset)) + gs.Color.ScG),
                    ScB = (float)((((offset - gs.Offset) * (ge.Color.ScB - gs.Color.ScB)) / (ge.Offset - gs.Offset)) + gs.Color.ScB)
                });
            }
        }
    }
}
