using System;
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

namespace Brinonor.OilHunt2
{
    /// <summary>
    /// Manages panning effects for the level background, including starting and
    /// ending one off panning effects.
    /// </summary>
    public class LevelController : MonoBehaviour
    {
        [SerializeField]
        protected LevelData data;

        /// <summary>
        /// Set up level panning.  Setting levelEdit changes how instantiation
        /// is done, and skips setting some panner parameters.
        /// </summary>
        public static void BuildPanners(LevelController contoller, Camera camera, bool levelEdit = false)
        {
            var ld = contoller.Data;
            // Static panner state is cleared so panners from an earlier level do not leak into
            // this one.
            LevelPanner.ResetPanners();

            // cutoff value for panning is distance from near plane to level
            LevelPanner.CalculateCutoff(
                camera,
                -camera.transform.position.z
            );

            GameSettings settings = GameSettings.Instance;
            Vector3 center, left, right;
            // Screen points at the depth of the z = 0 plane give the world x of the left edge,
            // centre and right edge.
            Vector3 mid = new Vector3(camera.pixelWidth / 2f, camera.pixelHeight / 2f, -camera.transform.position.z);
            center = camera.ScreenToWorldPoint(new Vector3(mid.x, mid.y, mid.z));
            left = camera.ScreenToWorldPoint(new Vector3(0f, mid.y, mid.z));
            right = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, mid.y, mid.z));

            center.x += settings.geometry.centerOffset.x;
            center.y += settings.geometry.centerOffset.y;
            left.y += settings.geometry.centerOffset.y;
            right.y += settings.geometry.centerOffset.y;

            var panContainer = contoller.gameObject;
            var panTransform = panContainer.transform;
            // Set to left side of camera so our minimum pan is 0.
            // All panners inherit this position.
            panTransform.position = left;

            // Starts inverted so the first main block sets both limits; with no main blocks it
            // remains inverted.
            Vector2 limits = new Vector2(float.MaxValue, float.MinValue);

            var panners = new List<LevelPanner>();

            int layerCount = 1;
            if (ld.Layers != null)
                layerCount = ld.Layers.Count + 1;

            // First iteration == main panner.
            for (int layerId = 0; layerId < layerCount; ++layerId)
            {
                string pannerName = string.Format("Panner {0}", layerId);
                int layerAdjId = layerId - 1;
                if (ld.Layers != null && layerAdjId >= ld.Layers.Count)
                    break;

                List<LevelBlock> blocks = null;
                LevelData.BlockLayer layer = null;
                if (layerAdjId >= 0) // First layer is main.
                {
                    layer = ld.Layers[layerAdjId];
                    blocks = levelEdit ? layer.Blocks : layer.GetBlocks();
                    // Very important to avoid empty top-level objects in Prefab view.
                    if (blocks.Count == 0)
                        continue;

                    if (!string.IsNullOrEmpty(layer.Name))
                        pannerName = string.Format("Panner {0}", layer.Name);
                }

                var lo = new GameObject(pannerName);
                lo.transform.SetParent(panTransform);
                lo.transform.localPosition = Vector3.zero;
                var layerPan = lo.AddComponent<LevelPanner>();
                layerPan.IsMain = layerId == 0;
                if (layerPan.IsMain)
                {
                    layerPan.Ratio = 1;
                }
                else if (layer != null)
                {
                    layerPan.LoadLayerSettings(layer);
                }

                layerPan.Init();

                // For the main panner, use the explicit main blocks list,
                // otherwise the block list we already collected up top.
                var objs = (layerId == 0) ? ld.MainBlocks : blocks;
                if (objs == null)
                    continue;

                int blockId = -1;
                foreach (LevelBlock lba in objs)
                {
                    if (lba == null)
                    {
                        Debug.LogWarningFormat("Empty level block in layer {0}", pannerName);
                        continue;
                    }
                    // Counted only for blocks that are present, so names stay consecutive when
                    // entries are missing.
                    ++blockId;

                    LevelBlock lb = UnityEngine.Object.Instantiate<LevelBlock>(lba);
                    if (lb == null)
                        continue;

                    // Clean the object name of all instantiated blocks.
                    lb.name = levelEdit ? lba.name : string.Format("{0} [{1}]", lba.name, blockId);

                    // Panners set position based on ratio.
                    LevelBlock creation = layerPan.AddBlock(lb);
                    if (levelEdit)
                    {
                        creation.gameObject.SetActive(true);
                    }

                    // Calculate level limits after block is positioned.
                    if (layerPan.IsMain)
                    {
                        Bounds bnd = creation.GetBounds();
                        limits.x = Mathf.Min(limits.x, bnd.min.x);
                        limits.y = Mathf.Max(limits.y, bnd.max.x);
                    }
                }

                panners.Add(layerPan);
            }

            LevelPanner.Limits = limits;

            // Calculate a pan limit on foreground panners so they move
            // a set distance relative to main layer.
            Vector3 rightScreenMarginVector = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, 0, 0));
            foreach (LevelPanner lp in panners)
            {
                if (lp.IsMain)
                {
                    continue;
                }

                lp.CalculatePanLimit(rightScreenMarginVector.x);
                // Automatic panning starts only in play mode, not in the editor.
                if (Application.isPlaying)
                {
                    lp.StartAutoPan();
                }
            }

            contoller.data = ld;
            contoller.Left = left;
            contoller.Center = center;
            contoller.Right = right;
            contoller.Panners = panners;

            // Keep the generated panners out of builds.
            contoller.gameObject.hideFlags = HideFlags.DontSaveInBuild;
        }

        // Used by level editor
        public static LevelController CreateLevelController(LevelData data, Camera camera, bool levelEdit = false)
        {
            GameObject container = new GameObject(string.Format("{0} Panners", data.name));
            LevelController controller = container.AddComponent<LevelController>();
            controller.data = data;
            BuildPanners(controller, camera, levelEdit);
            return controller;
        }

        public Vector3 Left { get; protected set; }
        public Vector3 Center { get; protected set; }
        public Vector3 Right { get; protected set; }
        public List<LevelPanner> Panners { get; protected set; }

        public LevelData Data
        {
            get
            {
                return data;
            }
        }

        [ContextMenu("Save Data")]
        void SaveData()
        {
        }
    }
}
