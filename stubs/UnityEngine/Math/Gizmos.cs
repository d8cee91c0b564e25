// Plain stand-in for Unity's Gizmos (engine stand-in): holds the colour and matrix; drawing calls draw nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
