using System;
using System.Collections;
using System.Globalization;
using CytaVan.Common.Utils.Singleton;

namespace CytaVan.Common.Utils
{
    /// <summary>
    /// Unix time conversions, and the player's country code for store prices. The country is the
    /// device's region (US when the device names none); it is answered on the next frame, the way
    /// a web lookup would answer, and kept for later calls.
    /// </summary>
    public class WWWUtils : DontDestroyMonoSingleton<WWWUtils>
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public string CountryCode { get; private set; }

        public void InitializeCountryCode(Action onInitialized)
        {
            if (!string.IsNullOrEmpty(CountryCode))
            {
                if (onInitialized != null)
                {
                    onInitialized();
                }
                return;
            }
            StartCoroutine(LookUpCountryCode(onInitialized));
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC to a UTC date.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            return Epoch.AddSeconds(unixTimeStamp);
        }

        /// <summary>
        /// A date (local or UTC) to seconds since 1970-01-01 UTC.
        /// </summary>
        public static double ConvertToTimestamp(DateTime value)
        {
            return (value.ToUniversalTime() - Epoch).TotalSeconds;
        }

        private IEnumerator LookUpCountryCode(Action onInitialized)
        {
            yield return null;
            string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            // The invariant region ("IV") names no country.
            CountryCode = code.Length == 2 && code != "IV" ? code : "US";
            if (onInitialized != null)
            {
                onInitialized();
            }
        }
    }
}
