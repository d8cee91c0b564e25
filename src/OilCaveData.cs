/*
 * Holds one cave's remaining oil amount and its fill level, a 0 to 1 fraction of the cave's
 * height, and links them to an OilCaveDisplay. ExtractOil turns a probe position's height within
 * the display bounds into an amount of oil removed and lowers the level to that height. Editor
 * context menus derive a full-cave amount from the cave polygon's area.
 */
using UnityEngine;

namespace Brinonor.OilHunt2 {
    public class OilCaveData : MonoBehaviour
    {
		[System.Serializable]
		public class CatchSettings {
			[Range (0f, 0.75f)]
			public float excludeMiddle;
			public Vector2 angles = new Vector2 (76f, 96f);
			public Vector2 speeds = new Vector2 (5f, 5f);
			public Vector2 startHoldTime = new Vector2 (0.2f, 0.7f);
		}

		[SerializeField]
		protected bool isUsed = false;
		[SerializeField]
		protected OilCaveDisplay view;

		public CatchSettings catchData;

		[SerializeField]
		[Tooltip("Calculated amount of oil if entire cave is filled")]
		protected float caveAreaAmount;

		[SerializeField]
		protected float amount = 50f;

		[SerializeField]
		[Range (0f, 1f)]
		protected float oilLevel = 0.5f;

		public float Amount {
			get {
				return amount;
			}
		}

		public float OilLevel {
			get {
				return oilLevel;
			}
		}

		public bool IsUsed {
			get {
				return isUsed;
			}
			protected set {
				isUsed = value;
			}
		}

		public OilCaveDisplay View {
			get {
				return view;
			}
		}

		public float CaveAreaAmount {
			get {
				return caveAreaAmount;
			}
		}

		public float OriginalOilAmount {
			get;
			protected set;
		}
		public float OriginalOilLevel {
			get;
			protected set;
		}

		protected void Reset() {
			view = GetComponentInChildren<OilCaveDisplay> ();
		}

		/// <summary>
		/// Setting the view's level also pushes it to the shader. The starting amount and level are
		/// kept so later changes can be compared against them.
		/// </summary>
		void Start () {
			view.OilLevel = oilLevel;
			OriginalOilAmount = amount;
			OriginalOilLevel = oilLevel;
		}

		[ContextMenu("Set Amount By Cave Area")]
		void SetAmountByCaveArea() {
			// Example: a caveAreaAmount of 120 at oilLevel 0.5 gives an amount of 60.
			amount = Mathf.RoundToInt (caveAreaAmount * oilLevel);
		}

		[ContextMenu("Calculate Cave Area Amount")]
		public void CalculateCaveAreaAmount () {
			if (view == null) {
				// Reset finds the display among the children so this also works on a freshly added
				// component.
				Reset ();
			}

			var polyMesh = view.GetComponent<PolyMesh> ();
			var area = Triangulate.Area (polyMesh.GetEdgePoints ());

			var gameSettings = Resources.Load<GameSettings> ("GameSettings");
			// Abs keeps the amount positive whatever sign the polygon area comes back with.
			caveAreaAmount = Mathf.Abs (gameSettings.caves.amountDensity * area);
		}

		public void SetOilAmountLevel(float oilAmount, float level, bool updateView = false) {
			amount = oilAmount;
			oilLevel = level;

			if (updateView) {
				view.CaveDataUpdate ();
			}
		}

		public bool PositionInCave (Vector3 position, Vector3 fudgeFactor) {
			if (view == null || view.Collider == null) {
				return false;
			}

			// A direct hit on the collider is accepted first.
			bool caveOilCollision = view.Collider.OverlapPoint (position);
			
			if (caveOilCollision) {
				return true;
			}
			
			// if there's not direct collision, maybe there's more luck in other positions round the actual one	
			// AKA, if we actually hit the collider with our fishhook
			var otherRaycasts = new Vector2[] {
				new Vector2 (position.x - fudgeFactor.x, position.y - fudgeFactor.y),
				new Vector2 (position.x - fudgeFactor.x, position.y + fudgeFactor.y),
				new Vector2 (position.x + fudgeFactor.x, position.y + fudgeFactor.y),
				new Vector2 (position.x + fudgeFactor.x, position.y - fudgeFactor.y)
			};
			
			// The four corners offset by fudgeFactor are tested next, and the first one that
			// overlaps counts as in the cave.
			foreach (var rayPos in otherRaycasts) {
				if (view.Collider.OverlapPoint(rayPos)) {
					return true;
				}
			}

			return false;
		}

		public bool ExtractOil (Vector3 position, 
			Vector3 fudgeVector, out float levelRatio, out bool bonus, out float oilAmount) 
		{
			// The out values are set before the early return so callers always receive defined
			// values.
			levelRatio = oilLevel;
			bonus = false;
			oilAmount = 0f;
			if (view == null || view.Collider == null) {
				return false;
			}

			// The cave is marked used even when this probe extracts nothing.
			isUsed = true;

			var caveBounds = view.Bounds;
			// InverseLerp clamps, so y runs from 0 at the bottom of the bounds to 1 at the top.
			var y = Mathf.InverseLerp (caveBounds.min.y, caveBounds.max.y, position.y);

			levelRatio = y;

			bool inCave = PositionInCave (position, fudgeVector);

			if (!inCave || y > oilLevel) {
				return false;
			}

			// normal is 0 at the oil surface and 1 at the bottom. With amount 50, oilLevel 0.5 and
			// y 0.25, normal is 0.5, so 25 is extracted, 25 remains and the level drops to 0.25.
			float normal = Mathf.InverseLerp (oilLevel, 0f, y);
			oilAmount = amount * normal;
			oilLevel = y;

			this.amount -= oilAmount;
			return true;
		}
    }
}
