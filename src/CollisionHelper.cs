/*
 * Forwards Unity's 2D trigger enter, stay and exit callbacks as C# events. It drops any collider
 * that has no attached Rigidbody2D or whose body is kinematic, so subscribers hear only about
 * dynamic bodies.
 */
using System;
using UnityEngine;

namespace Brinonor.OilHunt2
{
    public class CollisionHelper : MonoBehaviour
    {
        public event Action<Collider2D> OnTrigger;
        public event Action<Collider2D> OnTriggerStay;
        public event Action<Collider2D> OnTriggerExit;

        /// <summary>
        /// Returns true for colliders to ignore: those without a body and those on kinematic
        /// bodies.
        /// </summary>
        private bool FilterCollider (Collider2D checkCollider)
        {
            if (checkCollider.attachedRigidbody == null)
            {
                return true;
            }

            if (checkCollider.attachedRigidbody.isKinematic)
            {
                return true;
            }

            return false;
        }

        private void OnTriggerEnter2D(Collider2D enterCollider)
        {
            if (FilterCollider(enterCollider))
            {
                return;
            }

            // Skips the call when nothing has subscribed.
            if(OnTrigger != null)
            {
                OnTrigger(enterCollider);
            }
        }

        private void OnTriggerStay2D(Collider2D enterCollider)
        {
            if (FilterCollider(enterCollider))
            {
                return;
            }

            if (OnTriggerStay != null)
            {
                OnTriggerStay(enterCollider);
            }
        }

        private void OnTriggerExit2D(Collider2D exitCollider)
        {
            if (FilterCollider(exitCollider))
            {
                return;
            }

            if (OnTriggerExit != null)
            {
                OnTriggerExit(exitCollider);
            }
        }
    }
}
