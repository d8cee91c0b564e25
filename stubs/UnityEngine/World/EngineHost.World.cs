// Plain stand-in support: host-side calls for the camera, renderer and render-texture stand-ins.
namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Camera.Render calls since the start (the host resets it).</summary>
        public static int CameraRenderCalls;

        /// <summary>Temporary render textures taken and not released.</summary>
        public static int HeldTemporaryRenderTextures => RenderTexture.held.Count;

        /// <summary>Gives a renderer without real art a local size (and centre), kept through Instantiate.</summary>
        public static void SetArtSize(Renderer r, Vector3 size, Vector3 center = default(Vector3))
        {
            r.m_ArtSize = size;
            r.m_ArtCenter = center;
        }
    }
}
