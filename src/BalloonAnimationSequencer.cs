/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
namespace Brinonor.OilHunt2
{
    using Ads;
    using UnityEngine;

    public class BalloonAnimationSequencer : MonoBehaviour
    {

    }
}
