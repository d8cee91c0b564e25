/*
 * Holds login popup text, login timeout and achievement retry limit in a lazily loaded Resources
 * asset.
 */
using UnityEngine;
using UnityToolbag;
using TextSource = UnityToolbag.TextSource;

namespace Brinonor.OilHunt2.SocialGame
{
    public class SocialSettings : ScriptableObject
    {
        private static SocialSettings _instance;
        public static SocialSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<SocialSettings>("SocialSettings");
                }

                return _instance;
            }
        }

        [TextSource.TextSourceId]
        public string textLoginPopup;

        /// <summary>
        /// Seconds; SocialManager subtracts Time.deltaTime each frame while waiting.
        /// </summary>
        public float timeout = 30f;

        /// <summary>
        /// ReportComplete stops once tryCount exceeds this.
        /// </summary>
        public int reportRetryLimit = 10;
    }

}
