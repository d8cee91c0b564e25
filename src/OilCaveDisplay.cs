/*
 * Drives a cave's oil shader through the _CaveData property: the fill level, a wave centre and a
 * wave height. AnimateOilLevel tweens the level with DOTween and runs a wave coroutine while that
 * tween is active. When the tween finishes, the wave eases back to zero. It also runs in edit
 * mode, so level changes show up in the editor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UniRx;

namespace Brinonor.OilHunt2 {
	[ExecuteInEditMode]
    public class OilCaveDisplay : MonoBehaviour
    {
		[SerializeField]
		protected MeshRenderer targetRenderer;

		public Collider2D Collider { get; protected set; }
		public bool IsAnimating { get; protected set; }

		public Tween Anim { get; protected set; }

		[SerializeField]
		[HideInInspector]
		[Range (0f, 1f)]
		protected float oilLevel = 1f;
		public float OilLevel {
			get {
				return oilLevel;
			}
			set {
				// Every level change is written straight to the renderer's property block.
				oilLevel = value;
				CaveDataUpdate ();
			}
		}

		public float OilLevelWorld {
			get {
				return GetWorldYFromOilLevel (oilLevel);
			}
		}

		public float GetWorldYFromOilLevel(float level) {
			// Example: for bounds y from -2 to 2, a level of 0.25 maps to a world y of -1.
			return Mathf.Lerp (Bounds.min.y, Bounds.max.y, level);
		}

		public Bounds Bounds {
			get {
				return targetRenderer.bounds;
			}
		}

		void Reset() {
			targetRenderer = GetComponent<MeshRenderer> ();
		}

		void Start () {
			CaveDataUpdate ();
			Collider = GetComponentInChildren<Collider2D> (true);

			targetRenderer.sortingLayerID = GameSettings.Instance.caves.oilCaveContentsLayer;
		}

		public void CaveDataUpdate () {
			if (targetRenderer == null) {
				return;
			}

			// The read-modify-write on a property block keeps this renderer's other properties and
			// changes only this renderer.
			MaterialPropertyBlock materialProperties = new MaterialPropertyBlock ();
			targetRenderer.GetPropertyBlock (materialProperties);

			float boundsHeight = targetRenderer.bounds.size.y;
			var caveData = materialProperties.GetVector ("_CaveData");
			caveData.x = waveCenter;
			caveData.y = waveDisplayHeight;

			var settings = GameSettings.Instance.caves;
			// World-unit settings are divided by the bounds height to become fractions of it; for
			// example, a film height of 0.2 in a cave 4 units tall becomes 0.05 below the wave
			// level.
			var waveLevel = oilLevel + waveDisplayHeight / 2f;
			caveData.z = waveLevel - settings.oilFilmHeight / boundsHeight;
			caveData.w = waveLevel;

			materialProperties.SetFloat ("_EdgeSmooth", settings.oilEdgeSmooth / boundsHeight);
			materialProperties.SetVector ("_CaveData", caveData);
			targetRenderer.SetPropertyBlock (materialProperties);
		}

		private float waveCenter = 0f;

		public void AnimateOilLevel(Vector3 pos, float newLevel, float time, GameSettings.OilCaveSettings settings) {
			var bounds = targetRenderer.bounds;
			waveCenter = Mathf.InverseLerp (bounds.min.x, bounds.max.x, pos.x);
			waveCenter = Mathf.Clamp01 (waveCenter);

			IsAnimating = true;
			// The tween writes through OilLevel, so the shader updates on every step, and
			// IsAnimating ends the wave loop once the tween completes.
			Anim = DOTween.To (
				() => oilLevel, 
				value => {
					OilLevel = value;
				}, 
				newLevel, 
				time)
				.SetEase (settings.oilDrainCurve)
				.OnUpdate (CaveDataUpdate)
				.OnComplete (() => {
					IsAnimating = false;
				});

			
			// The wave coroutine runs each frame on UniRx's main-thread micro coroutine runner.
			MainThreadDispatcher.StartUpdateMicroCoroutine (WaveAnimator (settings));
		}

		private IEnumerator WaveAnimator(GameSettings.OilCaveSettings settings) {
			float boundsHeight = targetRenderer.bounds.size.y;
			waveDisplayHeight = 0f;
			float targetWaveHeight = settings.waveHeight / boundsHeight;
			float t = 0f;
			float animDir = 1f;

			while (IsAnimating) {
				// t moves back and forth between about 0 and 1 at waveSpeed per second, scaling
				// the wave height.
				t += animDir * Time.deltaTime * settings.waveSpeed;

				if (animDir > 0f && t >= 1f) {
					animDir = -1f;
				} else if (animDir < 0f && t <= 0f) {
					animDir = 1f;
				}
				
				waveDisplayHeight = t * targetWaveHeight;
				yield return null;
			}

			// After draining, the wave snaps to full height and then eases to 0 over waveSettle
			// seconds.
			waveDisplayHeight = targetWaveHeight;
			DOTween.To (
					() => waveDisplayHeight,
					value => waveDisplayHeight = value,
					0f,
					settings.waveSettle)
				.OnUpdate (CaveDataUpdate)
				.SetEase (settings.waveEase);
		}
		private float waveDisplayHeight = 0f;
    }
}
