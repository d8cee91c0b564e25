/*
 * Groups tunable values for oil-cave gameplay into serializable sections (caves, oil catch,
 * movement, prefabs, level geometry and party mode) on one ScriptableObject asset. Instance loads
 * that asset from a Resources folder on first access and caches it, so every reader shares the
 * same object. Apart from the two layer-mask properties, the nested classes hold only data with
 * Inspector defaults and no logic.
 */
using UnityEngine;
using UnityToolbag;
using DG.Tweening;

namespace Brinonor.OilHunt2
{
    public class GameSettings : ScriptableObject
    {
        /// <summary>
        /// Energy, steering, exhaustion, input velocity and camera values for the player;
        /// serialized values in the asset replace these field initializers.
        /// </summary>
        [System.Serializable]
        public class MovementSettings
        {
            [Header("Energy")]
            public float startingEnergy = 50f;
            /// <summary>
            /// Range only limits the Inspector slider; a value written from code is not clamped.
            /// </summary>
            [Range(0, 1)]
            public float startingRatio = 0.5f;
            [Tooltip("Energy rate for movement")]
            public float energyRate = 3f;

            [Tooltip("Additional energy used on start of input")]
            public float inputStartEnergy;

            [Space]
            public bool refScreenCenter = true;

            [Header("Movement")]
            [Tooltip("Movement speed")]
            public float moveSpeed;
            public float movementDeadZone = 1f;

            [Tooltip("Speed applied for brake")]
            public float brakeSpeed;

            [Tooltip("Speed player to use slow run animation")]
            public float slowRunSpeed = 6f;

            [Tooltip("Minimum time before tap is processed")]
            public float minTapTime;

            [Tooltip("Minimum timescale for movement animation")]
            public float minimumAnimSpeed = 0.5f;

            [Tooltip("Maximum timescale for movement animation")]
            public float maximumAnimSpeed = 1f;

            [Header("Exhaustion")]
            [Tooltip("Speed player will move when exhausted")]
            public float exhaustionSpeed;

            public float exhaustionThreshold = 10f;
            public float exhaustionBrakeForce = 0.5f;

            [Header("Input Velocity")]
            public float accelerateSpeed;
            public float decelerateSpeed;
            public AnimationCurve touch3DCurve;

            [Header("Camera Settings")]
            public float camMaxSpeed = 6f;
            public float camSmoothMin = 0.15f;
            public float camSmoothMax = 0.5f;
            public float camForwardRatio = 0.6f;
            public float camForwardRatioCatch = 0.6f;
            [Range(0f, 0.6f)]
            public float camForwardMax = 0.8f;
        }


        [System.Serializable]
        public class OilCaveSettings
        {
            [LayerProperty]
            public int groundLayer;
            [LayerProperty]
            public int oilLayer;
            /// <summary>
            /// Turns the stored layer index into an int bitmask by going through the layer's name;
            /// for example, a named layer 8 gives 1 &lt;&lt; 8 = 256. The mask is rebuilt on every
            /// read.
            /// </summary>
            public int GroundMask { get { return LayerMask.GetMask(LayerMask.LayerToName(groundLayer)); } }
            /// <summary>
            /// Same conversion as GroundMask, applied to oilLayer.
            /// </summary>
            public int OilMask { get { return LayerMask.GetMask(LayerMask.LayerToName(oilLayer)); } }
            [SortingLayer]
            public int oilCaveLayer;
            [SortingLayer]
            public int oilCaveContentsLayer;

            [Tooltip("Amount of oil per area unit, used to automatically set amount of oil in generated caves")]
            public float amountDensity;
            public float missPaddingTime;
            public AnimationCurve pipeInsertCurve;

            [Tooltip("Forgiveness factor for pipe missing target")]
            public float pipeFudgeFactor;

            [Tooltip("Wait for pipe hit animation event before dropping pipe")]
            public bool useAnimEvent;

            [Tooltip("Animation curve for draining oil from cave")]
            public AnimationCurve oilDrainCurve;

            [Header("Cave Visuals")]
            public Material oilCaveMaterial;

            [Space]
            public float waveFrequency;
            public float swipeMinPixels = 50f;

            [Header("Oil Pipe")]
            public float pipeMaxHeight = 4f;
            public float pipeExtendSpeed = 2.5f;
            public float pipeFallTime = 0.5f;
            [Tooltip("Distance pipe extends above ground")]
            public float pipeFloorHeight = 0.2f;

            [Header("Oil Drain")]
            [Tooltip("Speed oil will drain")]
            public float oilDrainSpeed = 2f;

            [Header("Oil Restore")]
            public float oilRestoreRate = 10f;
            public float pipeFadeTime = 0.3f;
            public float oilFilmHeight = 0.05f;
            public float oilEdgeSmooth = 0.01f;
            public float waveHeight = 0.8f;
            public float waveSpeed = 0.5f;
            public float waveSettle = 0.5f;
            public Ease waveEase = Ease.OutElastic;

            [Space]
            public float drainTimeStartCatch = 0.5f;
        }

        /// <summary>
        /// oilParticleLayer is a single layer index and oilParticleMask a separate LayerMask, so
        /// this class does not keep the two in step.
        /// </summary>
        [System.Serializable]
        public class OilCatchSettings
        {
            [LayerProperty]
            public int oilParticleLayer;
            public LayerMask oilParticleMask;

            [Tooltip("Guaranteed oil catch time")]
            public float minimumTime;
            [Tooltip("How much oil adds a second to catch gameplay")]
            public float oilDurationUnit;
            [Tooltip("Time player has to move after particle system stops firing")]
            public float cooldown;

            [Space]
            public OilCaveData.CatchSettings defaultCatchSettings;

            [Header("Energy")]
            [Tooltip("Multiply oil collected to generate energy")]
            public float oilEnergyMultiplier = 1f;

            [Header("Catch")]
            [Tooltip("Distance from pipe considered the catch zone")]
            public float catchZoneRadius = 10f;
            [Tooltip("Cave oil ratio needed to get max spray speed")]
            [Range(0f, 1f)]
            public float oilRatioToMaxSpeed = 0.5f;
            [Tooltip("Max velocity of oil spray")]
            public float spraySpeedMax = 17.5f;
            [Tooltip("Min velocity of oil spray")]
            public float spraySpeedMin = 10.5f;
        }
    

        [System.Serializable]
        public class LevelGeometrySettings
        {
            public Vector2 centerOffset;
            [Tooltip("Padding to the side for physics blockers")]
            public float sidePadding;
            [Tooltip("Oil catch limits to the side")]
            public float sideLimits;
        };

        /// <summary>
        /// References to PlayerCatcher, OilPipe and Balloon components, assigned in the Inspector;
        /// each stays null until assigned.
        /// </summary>
        [System.Serializable]
        public class PrefabSettings
        {
            public PlayerCatcher player;
            public OilPipe pipe;
            public Balloon balloon;
        }


        /// <summary>
        /// Party mode values; oilFloodSequence keeps the order its entries are given in the array.
        /// </summary>
        [System.Serializable]
        public class PartyGameSettings
        {
            [Reorderable]
            public int[] oilFloodSequence;
            public float continueRatio = 0.5f;
            public int continueCount = 3;
            public int continueCountCurrency = 1;
            public float continueTimer = 5f;
            [Range(0, 1)]
            public float floodFillRatio = 1f; // Percent of cave needed for complete flooding
        }


        private static GameSettings _instance;
        /// <summary>
        /// Resources.Load returns null when no asset named GameSettings exists under a Resources
        /// folder, so Instance can be null and each later access retries the load. Writes at run
        /// time change the one shared asset, and in the Editor those changes persist into it.
        /// </summary>
        public static GameSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<GameSettings>("GameSettings");
                }

                return _instance;
            }
        }

        /// <summary>
        /// Each section is a serializable class, so Unity fills it in when deserializing the asset
        /// rather than leaving it null.
        /// </summary>
        public OilCaveSettings caves;
        public OilCatchSettings oilCatch;
        public MovementSettings movement;
        public PrefabSettings prefabs;
        public LevelGeometrySettings geometry;
        [Header("(V2) Birthday Settings")]
        public PartyGameSettings party;

    }
}
