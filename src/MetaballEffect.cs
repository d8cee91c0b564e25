/*
 * Draws chosen layers through a custom shader. Before the attached camera renders, a hidden copy
 * of it renders each configured layer's culling mask into a downsampled temporary texture. A
 * hidden quad covering the camera's view, placed on that layer's sorting layer, then draws the
 * texture through one shared material. OnEnable builds the hidden camera, the quad mesh and one
 * quad object per layer. OnPreRender pushes colour, normal and specular settings and refreshes
 * every layer's texture each frame. OnDisable destroys those objects and releases the textures.
 * OnPreRender indexes layers by the positions in layerRenders, so both arrays must keep the same
 * length between OnEnable calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

namespace Brinonor.OilHunt2
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class MetaballEffect : MonoBehaviour
    {
        [SerializeField]
        protected Shader shader;

        [Header("Layers")]
        [Reorderable, SerializeField]
        protected MetaballLayer[] layers;

        /// <summary>
        /// Divides the camera's pixel size for the layer textures using integer division; a
        /// 1920x1080 camera with 2 gives 960x540 textures. It is read only in OnEnable.
        /// </summary>
        [Range(1, 4), SerializeField]
        protected int downsample = 2;

        [Header("Oil")]
        [SerializeField]
        protected Color color;
        [SerializeField]
        protected Color colorStart;

        [Header("Normals")]
        [SerializeField]
        protected float smoothing = 5;
        [SerializeField]
        protected float depth = 3;
        [Range(0.01f, 1F), SerializeField]
        protected float cutoff = 0.5f;

        [Header("Specular")]
        [SerializeField]
        protected Color specularColor;
        [SerializeField]
        protected float specularStrength = 0.5f;
        [SerializeField]
        protected Vector2 lightDir;

        Camera targetCam;
        protected Camera camEffect;

        /// <summary>
        /// Size of one layer-texture texel in UV units, for example (1/960, 1/540). It is computed
        /// when the hidden camera is created and sent to the shader in _Lighting.zw.
        /// </summary>
        Vector2 camPixelOffset;
        Mesh renderMesh;
        LayerRender[] layerRenders;

        int renderWidth;
        int renderHeight;

        Material m_Material;
        /// <summary>
        /// Created from the shader on first use and shared by every layer quad. HideAndDontSave
        /// keeps it out of the scene and saved assets, so OnDisable has to destroy it explicitly.
        /// </summary>
        protected Material material
        {
            get
            {
                if (m_Material == null && shader != null)
                {
                    m_Material = new Material(shader);
                    m_Material.hideFlags = HideFlags.HideAndDontSave;
                }
                return m_Material;
            }
        }

        protected virtual void Start()
        {
            // Setting enabled to false here makes Unity call OnDisable, which tears down whatever
            // OnEnable already built.
            if (!SystemInfo.supportsImageEffects)
            {
                enabled = false;
                return;
            }

            if (!shader || !shader.isSupported)
            {
                enabled = false;
                return;
            }

            targetCam = GetComponent<Camera>();

            // Unity calls OnEnable before Start, so this call builds the setup only when the
            // hidden camera doesn't exist yet.
            if (camEffect == null)
            {
                OnEnable();
            }
        }

        protected virtual void OnEnable()
        {
            targetCam = GetComponent<Camera>();
            renderWidth = targetCam.pixelWidth / downsample;
            renderHeight = targetCam.pixelHeight / downsample;

            // The hidden camera stays disabled, so it renders only when OnPreRender calls Render.
            if (camEffect == null)
            {
                var go = new GameObject("Metaball Effect Cam");
                go.hideFlags = HideFlags.HideAndDontSave;
                camEffect = go.AddComponent<Camera>();
                camEffect.enabled = false;
                camEffect.targetTexture = null;

                camPixelOffset = new Vector2(1F / renderWidth, 1F / renderHeight);
            }

            // Create reference Z value
            var camDepthVal = targetCam.transform.position;
            // Screen corners are projected at a depth equal to minus the camera's z. For a camera
            // looking down +Z this lands on the world plane z = 0; a camera at z = -10, for
            // example, uses depth 10. The quad built from these points spans the whole view.
            var worldMin = targetCam.ScreenToWorldPoint(new Vector3(0, 0, -camDepthVal.z));
            var worldMax = targetCam.ScreenToWorldPoint(new Vector3(targetCam.pixelWidth, targetCam.pixelHeight, -camDepthVal.z));
            var renderCenter = (worldMin + worldMax) * 0.5f;

            if (renderMesh == null)
            {
                // Create a flat square to put render plane on
                renderMesh = new Mesh();
                renderMesh.hideFlags = HideFlags.HideAndDontSave;
                renderMesh.name = "Metaball Render Mesh";

                // Vertices are stored relative to the view centre, so one shared mesh serves every
                // layer object and each object is moved to that centre.
                renderMesh.SetVertices(new List<Vector3>() { new Vector3(worldMin.x, worldMin.y, worldMin.z) - renderCenter, 
                    new Vector3(worldMax.x, worldMin.y, worldMin.z) - renderCenter, new Vector3(worldMax.x, worldMax.y, worldMin.z) - renderCenter, new Vector3(worldMin.x, worldMax.y, worldMin.z) - renderCenter});
                // UVs run 0..1 across the quad so each layer texture maps onto the full view. The
                // back-facing normals point toward a camera looking down +Z.
                renderMesh.SetUVs(0, new List<Vector2>() { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) });
                renderMesh.SetNormals(new List<Vector3>() { Vector3.back, Vector3.back, Vector3.back, Vector3.back});
                renderMesh.SetIndices(new int[] { 0, 1, 2, 3 }, MeshTopology.Quads, 0);
            }

            // One hidden quad object is created per configured layer, at the same index as in
            // layers; all of them share the mesh and the material.
            layerRenders = new LayerRender[layers.Length];
            int i = -1;
            foreach (var layer in layers)
            {
                ++i;
                var renderLayer = new LayerRender();

                var go = new GameObject("Metaball layer");
                go.hideFlags = HideFlags.HideAndDontSave;
                go.transform.position = renderCenter; 

                var mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = renderMesh;

                renderLayer.renderer = go.AddComponent<MeshRenderer>();
                // The layer's sorting layer decides which sprites the quad draws over or under.
                renderLayer.renderer.sortingLayerID = layer.sortingLayer;
                renderLayer.renderer.material = material;

                layerRenders[i] = renderLayer;
            }
        }

        protected virtual void OnDisable()
        {
            // DestroyImmediate is used because the component also runs in edit mode, where Destroy
            // is not allowed.
            if (m_Material)
            {
                DestroyImmediate(m_Material);
            }

            if (camEffect != null)
            {
                camEffect.targetTexture = null;
                DestroyImmediate(camEffect.gameObject);
            }

            if (layerRenders != null)
            {
                for (int i = 0; i < layerRenders.Length; ++i)
                {
                    var rl = layerRenders[i];
                    if (rl.renderer != null)
                    {
                        DestroyImmediate(rl.renderer.gameObject);
                    }
                    // Returns the last frame's textures to the temporary pool.
                    if (rl.texture != null) RenderTexture.ReleaseTemporary(rl.texture);
                }

                layerRenders = null;
            }

            if (renderMesh != null)
            {
                DestroyImmediate(renderMesh);
            }
        }

        void OnPreRender()
        {
            // Without the hidden camera there is nothing to render layers into, so the effect
            // switches itself off.
            if (camEffect == null)
            {
                enabled = false;
                return;
            }

            var color = specularColor;
            // Specular strength is carried in the alpha channel of the specular colour.
            color.a = specularStrength;

            // The 2D light direction gets z = -1 and is normalised, so (1, 1) becomes about
            // (0.577, 0.577, -0.577). Its x and y go to _Lighting and its z to _Settings.w.
            var ld = new Vector3(lightDir.x, lightDir.y, -1F);
            ld.Normalize();

            material.SetColor("_Color", this.color);
            material.SetColor("_ColorStart", colorStart);
            material.SetColor("_SpecularColor", color);
            material.SetVector("_Settings", new Vector4(cutoff, smoothing, depth, ld.z));
            material.SetVector("_Lighting", new Vector4(ld.x, ld.y, camPixelOffset.x, camPixelOffset.y));

            // Create reference Z value
            var camDepthVal = targetCam.transform.position;
            // Recomputed every frame so the quads follow the camera when it moves.
            var worldMin = targetCam.ScreenToWorldPoint(new Vector3(0, 0, -camDepthVal.z));
            var worldMax = targetCam.ScreenToWorldPoint(new Vector3(targetCam.pixelWidth, targetCam.pixelHeight, -camDepthVal.z));
            var renderCenter = (worldMin + worldMax) * 0.5f;

            // Copies position, projection and the other camera settings so each layer texture
            // lines up with the screen; the culling mask is then overridden for each layer.
            camEffect.CopyFrom(targetCam);

            for (int i = 0; i < layerRenders.Length; ++i)
            {
                var renderLayer = layerRenders[i];
                var layer = layers[i];

                renderLayer.renderer.transform.position = renderCenter;

                // Each layer keeps its texture until its next render, so the quads draw their own.
                if (renderLayer.texture != null) RenderTexture.ReleaseTemporary(renderLayer.texture);
                // The texture size comes from OnEnable, so a resized camera keeps the old size
                // until the component is enabled again.
                var rt = renderLayer.texture = RenderTexture.GetTemporary(renderWidth, renderHeight, 0);
                camEffect.targetTexture = rt;
                camEffect.cullingMask = layer.cullingMask;
                camEffect.Render();

                // A property block gives each quad its own texture while every quad keeps the one
                // shared material.
                var props = new MaterialPropertyBlock();
                props.SetTexture("_MainTex", rt);
                renderLayer.renderer.SetPropertyBlock(props);

                camEffect.targetTexture = null;
            }        
        }

        /// <summary>
        /// One inspector entry: cullingMask picks what the hidden camera draws into this layer's
        /// texture, and sortingLayer picks where the quad showing it is sorted.
        /// </summary>
        [Serializable]
        protected class MetaballLayer
        {
            public LayerMask cullingMask;
            [SortingLayer]
            public int sortingLayer;
        }

        /// <summary>
        /// Runtime state for one layer: the quad's renderer and the texture it currently shows,
        /// which is kept until the next frame's render releases it.
        /// </summary>
        protected class LayerRender
        {
            public MeshRenderer renderer;
            public RenderTexture texture;
        }
    }
}
