/*
 * Defines a level asset: an id, main blocks, a win ratio and block layers, where each layer's
 * GetBlocks builds the sequence of blocks it shows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

namespace Brinonor.OilHunt2 {
	[CreateAssetMenu (fileName = "Game Level", menuName = "Oil Hunt/Create Game Level")]
	public class LevelData : ScriptableObject {

		public string LevelId;

		[Reorderable]
		public List<LevelBlock> MainBlocks;

		public List<BlockLayer> Layers;
		
		[Range (0.01f, 1f)]
		public float winRatio = 0.6f;

		[System.Serializable]
		public class BlockLayer {
			public string Name;
			public float RatioOverride;
			[Reorderable]
			public List<LevelBlock> Blocks;

			public bool Randomize;
			public bool LoopBlocks;
			public int BlockSize;

			[Header("Auto Pan")]
			public bool DoAutoPan;
			public float AutoPanSpeed;

			public List<LevelBlock> GetBlocks() {
				var list = new List<LevelBlock> (Blocks);

				// LoopBlocks takes precedence over Randomize and cycles Blocks in order until
				// BlockSize entries exist, so blocks A, B, C with BlockSize 5 give A B C A B; with
				// neither flag set, Blocks is returned as a copy.
				if (LoopBlocks) {
					list.Clear ();
					int index = 0;
					for (int i = 0; i < BlockSize; i++) {
						list.Add (Blocks [index]);
						index++;
						if (index >= Blocks.Count) {
							index = 0;
						}
					}
				} else if (Randomize) {
					list.Clear ();
					for (int i = 0; i < BlockSize; i++) {
						// Integer Range excludes the upper bound, so every index is valid, and the
						// same block may repeat.
						var rndInt = UnityEngine.Random.Range (0, Blocks.Count);
						list.Add (Blocks [rndInt]);
					}
				}

				return list;
			}
		}
	}
}
