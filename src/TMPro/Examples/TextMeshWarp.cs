/*
 * Bends TextMeshPro text along VertexCurve. Each visible character is lifted to the curve's height
 * at its position across the text bounds, rotated to the curve's slope there, and optionally
 * sheared. While playing, the WarpText coroutine is wrapped in a UniRx observable; Start or
 * OnEnable subscribes it once, guarded by a null check, and OnDisable disposes it. After the first
 * warp, the coroutine warps again only when the text mesh has changed or when CurveScale,
 * ShearAmount or the value of the curve's second key changes.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;

namespace TMPro.Examples
{

    [ExecuteInEditMode]
    public class TextMeshWarp : MonoBehaviour
    {
        private TMP_Text m_TextComponent;
        private IDisposable warper;
        /// <summary>
        /// The default curve is flat at 0.5 across 0 to 1. Every character is raised by 0.5 times
        /// CurveScale, and the slope angle comes out as 360, which means no rotation.
        /// </summary>
        public AnimationCurve VertexCurve = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(0.5f, 0.5f), new Keyframe(1, 0.5f));

        public float AngleMultiplier = 1.0f;
        public float SpeedMultiplier = 1.0f;
        public float CurveScale = 1.0f;
        public float ShearAmount = 1.0f;


        void Start()
        {
            if (warper == null && Application.isPlaying)
            {
                warper = Observable.FromCoroutine(WarpText).Subscribe();
            }
        }


        void OnEnable()
        {
            if (warper == null && Application.isPlaying)
            {
                warper = Observable.FromCoroutine(WarpText).Subscribe();
            }
        }


        void OnDisable()
        {
            if (warper != null) {
                warper.Dispose();
                warper = null;
            }
            
        }

        /// <summary>
        /// Builds a separate curve from the source's keys, so the snapshot is its own object for
        /// the change check in WarpText.
        /// </summary>
        AnimationCurve CopyAnimationCurve(AnimationCurve curve)
        {
            AnimationCurve newCurve = new AnimationCurve();

            newCurve.keys = curve.keys;

            return newCurve;
        }

        /// <summary>
        /// Method to curve text along a Unity animation curve.
        /// </summary>
        IEnumerator WarpText()
        {
            // Unity's overloaded equality treats a destroyed component as null, so the coroutine
            // ends if the object is gone.
            if (this == null)
                yield break;

            if (m_TextComponent == null)
                m_TextComponent = GetComponent<TMP_Text>();

            if (m_TextComponent == null)
                yield break;

            // For the rightmost character, the look-ahead sample in ApplyWarp can fall just past
            // 1. Wrap mode Once keeps that sample from repeating the curve from its start.
            VertexCurve.preWrapMode = WrapMode.Once;
            VertexCurve.postWrapMode = WrapMode.Once;

            yield return null;

            Vector3[] vertices = null;

            ApplyWarp(ref vertices);
            m_TextComponent.havePropertiesChanged = true;  // Need to force the text object to be refreshed.


            // Seeding with ten times the current value makes the first comparison differ. Example:
            // CurveScale 1 gives 10, so the first pass rewarps. A value of 0 stays equal, since 0
            // × 10 is 0.
            float old_CurveScale = CurveScale * 10;
            float old_ShearAmount = ShearAmount * 10;
            AnimationCurve old_curve = CopyAnimationCurve(VertexCurve);


            while (true)
            {
                // Only the second key's value is compared, so the curve needs at least two keys.
                // Changing key times or other keys goes unnoticed unless the text itself changes.
                if (!m_TextComponent.havePropertiesChanged && old_CurveScale == CurveScale && old_ShearAmount == ShearAmount && old_curve.keys[1].value == VertexCurve.keys[1].value)
                {
                    yield return null;
                    continue;
                }

                old_CurveScale = CurveScale;
                old_ShearAmount = ShearAmount;
                old_curve = CopyAnimationCurve(VertexCurve);

                ApplyWarp(ref vertices);

                // After a rewarp, waits 25 ms before checking again, which limits how often the
                // mesh is rebuilt.
                yield return new WaitForSeconds(0.025f);
            }
        }

        void ApplyWarp(ref Vector3[] vertices)
        {
            // Regenerates the unwarped mesh first, so each warp starts from fresh geometry instead
            // of bending the previous result again.
            m_TextComponent.ForceMeshUpdate();

            TMP_TextInfo textInfo = m_TextComponent.textInfo;
            int characterCount = textInfo.characterCount;

            if (characterCount < 1)
                return;

            float boundsMinX = m_TextComponent.bounds.min.x;
            float boundsMaxX = m_TextComponent.bounds.max.x;

            TMP_CharacterInfo[] characterInfos = textInfo.characterInfo;

            for (int i = 0; i < characterCount; i++)
            {
                TMP_CharacterInfo charInfo = characterInfos[i];

                if (!charInfo.isVisible)
                    continue;

                // Get the index of the mesh used by this character.
                int vertexIndex = charInfo.vertexIndex;
                int materialIndex = charInfo.materialReferenceIndex;

                vertices = textInfo.meshInfo[materialIndex].vertices;

                // The pivot is the x midpoint between vertex 0 and vertex 2 on the character's
                // baseline. Subtracting it moves the quad to the origin, so rotation happens about
                // that point.
                Vector3 midBaseline = new Vector2((vertices[vertexIndex + 0].x + vertices[vertexIndex + 2].x) / 2, charInfo.baseLine);


                vertices[vertexIndex + 0] += -midBaseline;
                vertices[vertexIndex + 1] += -midBaseline;
                vertices[vertexIndex + 2] += -midBaseline;
                vertices[vertexIndex + 3] += -midBaseline;

                

                // Apply Shear Modifier
                float shear_value = ShearAmount * 0.01f;

                // Vertices 1 and 2 form the top and move right by the shear times the height above
                // the baseline; 0 and 3 move left by the shear times the depth below it. Example:
                // ShearAmount 1 and a top 20 units above the baseline shift the top by 0.2.
                Vector3 topShear = new Vector3(shear_value * (charInfo.topRight.y - charInfo.baseLine), 0, 0);
                Vector3 bottomShear = new Vector3(shear_value * (charInfo.baseLine - charInfo.bottomRight.y), 0, 0);

                vertices[vertexIndex + 0] += -bottomShear;
                vertices[vertexIndex + 1] += topShear;
                vertices[vertexIndex + 2] += topShear;
                vertices[vertexIndex + 3] += -bottomShear;


                

                // Normalises the pivot across the text bounds. Example: bounds -50 to 50 and a
                // pivot at 0 give 0.5, the curve's middle.
                float midPoint = (midBaseline.x - boundsMinX) / (boundsMaxX - boundsMinX);
                float t = midPoint + 0.0001f;
                

                float offsetY = VertexCurve.Evaluate(midPoint) * CurveScale;


                float offsetYAhead = VertexCurve.Evaluate(t) * CurveScale;

                // Compute the angle of rotation for the character

                Vector3 horizontal = new Vector3(1, 0, 0);

                // The tangent runs from the character's point on the curve to a point 0.0001
                // further along, with that offset converted back to world x.
                Vector3 tangent = new Vector3(t * (boundsMaxX - boundsMinX) + boundsMinX, offsetYAhead) - new Vector3(midBaseline.x, offsetY);

                
                // Acos gives an unsigned angle. The sign of the cross product's z picks the
                // direction: a 45° rise yields 45, and a 45° fall yields 315, the same as -45.
                float dot = Mathf.Acos(Vector3.Dot(horizontal, tangent.normalized)) * Mathf.Rad2Deg;
                Vector3 cross = Vector3.Cross(horizontal, tangent);
                float angle = cross.z > 0 ? dot : 360 - dot;
            



                // Rotates about the origin, where the character now sits, then lifts it by
                // offsetY. Adding midBaseline back afterwards returns it to its original x.
                Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(0, offsetY, 0), Quaternion.Euler(0, 0, angle), Vector3.one);


                // Apply Transformations

                vertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 0]);
                vertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 1]);
                vertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 2]);
                vertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(vertices[vertexIndex + 3]);

                vertices[vertexIndex + 0] += midBaseline;
                vertices[vertexIndex + 1] += midBaseline;
                vertices[vertexIndex + 2] += midBaseline;
                vertices[vertexIndex + 3] += midBaseline;
            }

            // Pushes the edited vertex arrays back into the text mesh so the warp is drawn.
            if (m_TextComponent != null)
                m_TextComponent.UpdateVertexData();

        }

    }
}
