/*
 * Scrolls layered block strips under a moving camera. Each panner adds itself to a shared static
 * list in Init and removes itself in OnDestroy. PanAll moves the camera within Limits, recomputes
 * the shared screen cutoffs, and then pans every registered panner. Each panner keeps its blocks
 * in a queue laid end to end by AddBlock and shows or hides each block against those cutoffs. With
 * auto pan enabled, a block that has scrolled off the left is moved back to the end of the strip.
 * LoadLayerSettings and CalculatePanLimit set the ratio and limit that Pan relies on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UniRx;
using UnityToolbag;

namespace Brinonor.OilHunt2 {
	public class LevelPanner : MonoBehaviour {
		/// <summary>
		/// Limits.x and Limits.y are the left and right world x bounds that the camera's visible
		/// edges may reach.
		/// </summary>
		public static Vector2 Limits;

		/// <summary>
		/// The cutoffs are shared by all panners, written by CalculateCutoff and read by
		/// BlockIsVisible, so they must be current before any Pan.
		/// </summary>
		protected static Vector3 cutoffLeft;
		protected static Vector3 cutoffRight;
		protected static List<LevelPanner> panners = new List<LevelPanner> ();

		[SerializeField]
		protected bool isMain;
		[ReadOnly]
		[SerializeField]
		protected float offset;
		[SerializeField]
		protected float maxPanLimit;
		[SerializeField]
		protected bool doAutoPan;
		[SerializeField]
		protected float autoPanSpeed;
		[SerializeField]
		protected float panRatio = 1f;

		protected Queue<LevelBlock> displayQueue = new Queue<LevelBlock>();

		public static void ResetPanners() {
			panners.Clear ();
		}

		public static void PanAll (float direction, Camera cam) {
			var camTransform = cam.transform;
			var newPos = camTransform.position + (Vector3.left * direction);
			
			// The right edge at mid height, minus the camera position, gives half the view width
			// in world units. With Limits (0, 40) and a half width of 5, the camera x is clamped
			// to [5, 35].
			var viewport = cam.ViewportToWorldPoint (new Vector3 (1f, 0.5f, 0f));
			viewport -= camTransform.position;

			newPos.x = Mathf.Clamp (newPos.x, Limits.x + viewport.x, 
				Limits.y - viewport.x);

			camTransform.position = newPos;

			// The camera sits at negative z looking toward z = 0, so -z is the depth used for the
			// screen-to-world conversion.
			float camDistance = -camTransform.position.z;
			CalculateCutoff(cam, camDistance);

			foreach (var p in panners) {
				p.Pan (direction);
			}
		}

		public static void CalculateCutoff(Camera cam, float camDistance) {
			var gameSettings = GameSettings.Instance;
			// sidePadding widens the screen in pixels on both sides, and the left cutoff is pushed
			// a further sideLimits world units to the left.
			Vector3 worldLeft = new Vector3 (-gameSettings.geometry.sidePadding, 0f, camDistance);
			Vector3 worldRight = new Vector3 (Screen.width + gameSettings.geometry.sidePadding, 0f, camDistance);

			cutoffLeft = cam.ScreenToWorldPoint (worldLeft) 
				- new Vector3 (gameSettings.geometry.sideLimits, 0f, 0f);
			cutoffRight = cam.ScreenToWorldPoint (worldRight);
		}

		/// <summary>
		/// Returns the first registered panner flagged as main, or null if there is none.
		/// </summary>
		public static LevelPanner MainPanner {
			get {
				foreach (var p in panners) {
					if (p.IsMain) {
						return p;
					}
				}

				return null;
			}
		}

		public bool IsMain {
			get {
				return isMain;
			}
			set {
				isMain = value;
			}
		}

		public float Ratio {
			get {
				return panRatio;
			}
			set {
				panRatio = value;
			}
		}

		public Queue<LevelBlock> BlockQueue {
			get {
				return displayQueue;
			}
		}

		public LevelBlock FirstBlock {
			get {
				// Queue.Peek throws InvalidOperationException when no block has been added.
				return displayQueue.Peek ();
			}
		}

		public LevelBlock LastBlock {
			get;
			protected set;
		}

		public LevelBlock LastVisible {
			get;
			protected set;
		}

		public void CalculatePanLimit (float cameraWorldWidth) {
			// Example: with Limits.y 40, a camera width of 10 and panRatio 0.5, the offset may
			// reach (40 - 10) * 0.5 = 15.
			maxPanLimit = (Limits.y - cameraWorldWidth) * Mathf.Abs (1f - panRatio);
		}

		public bool IsPannerEnd {
			get {
				// LastVisible only changes when some block is visible, so this stays true while
				// the appended block remains the rightmost one seen.
				return LastBlock == LastVisible;
			}
		}

		private void Start () {
			Init ();
		}

		public void Init () {
			offset = 0f;

			// The guard keeps the list free of duplicates when Init is called again after Start.
			if (!panners.Contains (this)) {
				panners.Add (this);
			}
		}

		private void OnDestroy () {
			panners.Remove (this);
		}

		private void Pan (float direction, bool forceRatio = false) {

			// pan sign is inverted
			var ratio = panRatio - 1f;

			// Auto pan moves blocks by the raw direction and does not change the stored offset.
			if (forceRatio) {
				ratio = 1f;
			}

			float worldPan = direction * ratio;

			// make sure that the new offset is within limits
			float newOffset = offset + worldPan;
			// This keeps offset within [0, maxPanLimit]: with offset 2 and worldPan -5, worldPan
			// becomes -2 and offset ends at 0.
			if (newOffset < 0f && !forceRatio) {
				worldPan = -offset;
			}

			if (newOffset > maxPanLimit) {
				worldPan = maxPanLimit - offset;
			}

			// add that amount to offset
			if (!forceRatio) {
				offset += worldPan;
			}

			Vector3 panMove = Vector3.right * worldPan;

			LevelBlock lastVisible = null;
			List<LevelBlock> hiddenItems = new List<LevelBlock> ();
			int queueIndex = -1;
			foreach (var b in displayQueue) {
				queueIndex++;
				var t = b.transform;
				t.position += panMove;

				var go = b.gameObject;

				bool wasActive = go.activeInHierarchy;
				bool isHiddenLeft;
				if (BlockIsVisible (b, out isHiddenLeft)) {
					// display block
					go.SetActive (true);
					lastVisible = b;
				} else {
					// hide block and schedule to remove from queue if
					// it was already inactive and is hidden behind left bounds
					go.SetActive (false);

					// A block is recycled only if it was already inactive before this pan, so a
					// block hidden on this pan stays queued for one more pan.
					if (!wasActive && isHiddenLeft) {
						hiddenItems.Add (b);
					}
				}
			}

			if (lastVisible != null) {
				LastVisible = lastVisible;
			}

			// Without auto pan the queue is never rotated, so blocks only slide and toggle.
			if (!doAutoPan) {
				return;
			}

			// process block queue deactivations
			foreach (var b in hiddenItems) {
				// Blocks are queued left to right, so blocks hidden on the left should be at the
				// front; each one is dequeued and re-added after LastBlock to make an endless
				// strip. Otherwise a warning is logged and Debug.Break pauses the editor.
				if (displayQueue.Peek () == b) {
					displayQueue.Dequeue ();
					AddBlock (b);
				} else {
					Debug.LogWarningFormat (b.gameObject,
						"Tried to dequeue hidden block, wasn't in front of display queue - {0}", b.name);
					Debug.Break ();
					break;
				}
			}
		}

		public void StartAutoPan() {
			if (!doAutoPan) {
				return;
			}

			// Pan runs every frame until this GameObject is destroyed.
			Observable.EveryUpdate ().TakeUntilDestroy (gameObject).Subscribe (HandleAutoPan);
		}

		private void HandleAutoPan (long l) {
			// The negative direction moves blocks left at autoPanSpeed world units per second.
			Pan (-autoPanSpeed * Time.deltaTime, true);
		}

		public void LoadLayerSettings(LevelData.BlockLayer layer) {
			panRatio = layer.RatioOverride;
			doAutoPan = layer.DoAutoPan;
			// Abs keeps the auto pan direction leftward whatever sign the layer uses.
			autoPanSpeed = Mathf.Abs (layer.AutoPanSpeed);
		}

		public LevelBlock AddBlock (LevelBlock block) {
			var blockT = block.transform;
			// The block is reset to the panner's origin and activated before its bounds are
			// measured.
			blockT.SetParent (transform);
			blockT.localPosition = Vector3.zero;

			var blockGo = block.gameObject;
			blockGo.SetActive (true);

			var blockPosition = GetBlockEndPosition (block, blockT);

			blockT.position = blockPosition;
			blockT.SetParent (transform, true);

			// The visibility check uses the current cutoffs, and making it the last sibling keeps
			// the hierarchy order the same as the queue order.
			blockGo.SetActive (BlockIsVisible (block));
			blockT.SetAsLastSibling ();
			LastBlock = block;

			displayQueue.Enqueue (block);

			return block;
		}

		public Vector3 GetBlockEndPosition(LevelBlock block, Transform blockT = null) {
			if (blockT == null) {
				blockT = block.transform;
			}
			
			var blockPosition = transform.position;
			if (LastBlock != null) {
				// Each new block starts at the previous block's right edge, and the first block
				// starts at the panner's position.
				blockPosition = new Vector3 (LastBlock.GetBounds (false).max.x, blockPosition.y, 0f);
			}

			var blockBounds = block.GetBounds (false);
			// blockDelta is the offset from the bounds' left edge to the pivot. With the pivot at
			// x 3 and bounds min at 1 the delta is 2, so after a previous edge of 10 the pivot
			// lands at 12 and the left edge at 10.
			var blockDelta = blockT.position - blockBounds.min;
			blockPosition.x += blockDelta.x;
			
			return blockPosition;
		}

		private bool BlockIsVisible (LevelBlock block) {
			bool isHiddenLeft;
			return BlockIsVisible (block, out isHiddenLeft);
		}

		private bool BlockIsVisible (LevelBlock block, out bool isHiddenLeft) {
			var blockBounds = block.GetBounds (false);
			// A block is hidden on the left when its right edge is past cutoffLeft, and it is also
			// invisible when its left edge is past cutoffRight.
			isHiddenLeft = blockBounds.max.x < cutoffLeft.x;
			if (blockBounds.min.x > cutoffRight.x || isHiddenLeft) {
				return false;
			}

			return true;
		}
	}
}
