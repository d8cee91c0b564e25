/*
 * A ScriptableObject holding per-platform ad unit IDs and the wait limits used by the provider,
 * loaded lazily from a Resources asset named AdMobSettings and then cached.
 */
namespace Brinonor.OilHunt2.Ads.AdMob
{
    using UnityEngine;
    
    public class AdMobSettings : ScriptableObject
    {
        [System.Serializable]
        public struct AdIds
        {
            public string bootAd;
            public string interstitialAd;
            public string rewardedAd;
            public string appId;
        }

        private static AdMobSettings _instance;

        public static AdMobSettings Instance
        {
            get
            {
                // If the asset is missing, Load returns null, nothing is cached, and every access
                // tries again.
                if (_instance == null)
                    _instance = Resources.Load<AdMobSettings>("AdMobSettings");

                return _instance;
            }
        }

        public AdIds AdIdAndroid;
        public AdIds AdIdIOS;
        
        /// <summary>
        /// Both values are in seconds and are reduced by Time.deltaTime in the provider's waits.
        /// </summary>
        public float fallbackTimeout = 10f;
        public float rewardTimeout = 1f;

        public AdIds AdId
        {
            get
            {
                // Returns the Android IDs on every platform.
                return AdIdAndroid;
            }
        }
    }
}
