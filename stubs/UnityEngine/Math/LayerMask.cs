// Plain stand-in for Unity's LayerMask (engine stand-in): layer bit masks and the layer name table (host-settable).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// Unity also exposes the mask as a public value property; here only the implicit int
        /// conversions read or set it.
        /// </summary>
        [SerializeField] int m_Mask;

        internal static readonly string[] Names = DefaultNames();

        static string[] DefaultNames()
        {
            var names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";

        public static int NameToLayer(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            return Array.IndexOf(Names, name);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static partial class EngineHost
    {
        // Names a user layer (like the project's tag and layer settings); kept across Reset().
        public static void SetLayerName(int layer, string name)
        {
            if (layer < 0 || layer >= 32) throw new ArgumentOutOfRangeException(nameof(layer));
            LayerMask.Names[layer] = string.IsNullOrEmpty(name) ? null : name;
        }
    }
}
