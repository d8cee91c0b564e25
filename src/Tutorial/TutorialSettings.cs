/*
 * Holds tutorial tuning values, a DOTween ease, the tutorial level and text-source ids for
 * dialogue and prompts in one ScriptableObject asset, reached through a static property that loads
 * it from Resources on first use.
 */
using UnityEngine;
using DG.Tweening;
using UnityToolbag;
using TextSource = UnityToolbag.TextSource;

namespace Brinonor.OilHunt2.Tutorial
{
    public class TutorialSettings : ScriptableObject
    {
        /// <summary>
        /// Groups one text-source id per tutorial prompt, so they serialize and show in the
        /// inspector as a single field.
        /// </summary>
        [System.Serializable]
        public struct Texts
        {
            [TextSource.TextSourceId]public string moveForward;
            [TextSource.TextSourceId] public string moveBackward;
            [TextSource.TextSourceId] public string initialMove;
            [TextSource.TextSourceId] public string findCave;
            [TextSource.TextSourceId] public string overCave;
            [TextSource.TextSourceId] public string pipeRelease;
            [TextSource.TextSourceId] public string oilCatch;
            [TextSource.TextSourceId] public string catchContinue;
            [TextSource.TextSourceId] public string catchFill;
            [TextSource.TextSourceId] public string nextButtonText;
        }

        private static TutorialSettings _instance;
        public static TutorialSettings Instance
        {
            get
            {
                // Caches the asset after the first load; if no asset named TutorialSettings is
                // found in a Resources folder, Load returns null and each later access tries
                // again.
                if (_instance == null)
                {
                    _instance = Resources.Load<TutorialSettings>("TutorialSettings");
                }
                return _instance;
            }
        }

		
		public bool skipTutorial = false;

        //2 taps to start
        public float tapNotifyWaitTime = 3f;
        /// <summary>
        /// Values saved on the asset override these field initializers, and fields without one
        /// default to zero.
        /// </summary>
        public float tapNotifyScaleUp;
        public float tapNotifyScaleTime;
        public int tapNotifyLoops;
        public float tapNotifyPause;
        public Ease tapNotifyEase;
        public float tapNotifyFadeIn = 0.5f;
        public float notifyTime = 2f;
        public float resetTime = 1f;
        public float tapMoveMinDistance = 1f;

        //2 tap to dig
        public float caveBoundary = 2f;
        public float firstCaveBoundary = 4f;

        //3 catching pipe
        public float catchMinAmount = 5f;
        public float catchMoveMinDistance = 0.5f;

        [Space]
        public float pauseTimeScale = 0.5f;
        public float pauseTimeDuration = 1f;

        public LevelData tutorialLevel;
        [Reorderable]
        [TextSource.TextSourceId]
        public string[] dialogue;
        public Texts text;
    }
}
