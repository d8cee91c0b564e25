/*
 * Holds the game scene's shared state as reactive properties that the UI can subscribe to, plus a
 * static Instance through which scene objects find the current manager. Subclasses supply the
 * behaviour; the base DropPipe and DebugEndGame do nothing.
 */
using System;
using UnityEngine;
using UniRx;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// The game scene's manager as the UI and the player see it: energy, oil, touch state, pause and
    /// whether a cave can be drilled.
    /// </summary>
    public class GameManagerBase : MonoBehaviour
    {
        public static GameManagerBase Instance { get; protected set; }

        public FloatReactiveProperty EnergyRatio { get; protected set; } = new FloatReactiveProperty();
        public BoolReactiveProperty GamePaused { get; protected set; } = new BoolReactiveProperty();
        public FloatReactiveProperty PlayerEnergy { get; protected set; } = new FloatReactiveProperty();
        public FloatReactiveProperty PlayerOilCollected { get; protected set; } = new FloatReactiveProperty();

        public float TouchLastTime { get; protected set; }
        public bool IsTouching { get; protected set; }
        public bool DigAllowed { get; protected set; }

        /// <summary>
        /// Raised by SetOverCave with whether the pipe is over a drillable cave; nothing is raised
        /// while no handler is attached.
        /// </summary>
        public event Action<bool> OnOverCave;

        protected virtual void Awake()
        {
            Instance = this;
        }

        protected virtual void OnDestroy()
        {
            // Clears Instance only if a newer manager has not already replaced it.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        protected void SetOverCave(bool isOver)
        {
            if (OnOverCave != null)
            {
                OnOverCave(isOver);
            }
        }

        public virtual void DropPipe()
        {
        }

        public virtual void DebugEndGame(bool didLose)
        {
        }
    }
}
