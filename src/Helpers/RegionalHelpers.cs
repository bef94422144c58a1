using System.Globalization;

namespace OnboardMemoryManager.Helpers
{
    public static class RegionalHelpers
    {
        /// <summary>
        /// The brand prefix of the regional resource keys (for example Brand + "_Update_URL"). Japan
        /// has a regional brand; every other region uses the main one, which also names the
        /// program's ComponentModel namespace.
        /// </summary>
        public static string Brand
        {
            get { return RegionInfo.CurrentRegion.TwoLetterISORegionName == "JP" ? "Calvara" : "Calbelia"; }
        }
    }
}
