/*
 * Checks the values that visual components pass to their shaders and meshes in the host's scenes:
 * the metaball camera effect, tiled sprites, cave oil displays, the warped title and the
 * dialogue's tap area. Most checks read a renderer's MaterialPropertyBlock through Block, or the
 * counters EngineHost keeps for camera renders and temporary render textures. MetaballEffect is
 * also rebuilt with private fields changed through Host.Get and Host.Set, to cover several layers
 * and a missing shader.
 */
using System.Linq;
using Brinonor.OilHunt2;
using DarkTonic.MasterAudio;
using Spine.Unity;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The visual components in the scenes the host builds.</summary>
public class VisualTests : HostTest
{
    static Vector4 Block(Renderer renderer, string name)
    {
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block.GetVector(name);
    }

    [Fact]
    public void MetaballEffectRendersEachLayerAndTearsDownOnDisable()
    {
        PlayLevel();
        var effect = Camera.main.GetComponent<MetaballEffect>();
        var quad = GameObject.Find("Metaball layer").GetComponent<MeshRenderer>();
        int renders = EngineHost.CameraRenderCalls;
        EngineHost.Frame();

        // One frame with the default single layer adds one camera render and holds one temporary
        // texture.
        Assert.Equal(1, EngineHost.CameraRenderCalls - renders);
        Assert.Equal(1, EngineHost.HeldTemporaryRenderTextures);
        var block = new MaterialPropertyBlock();
        quad.GetPropertyBlock(block);
        var texture = (RenderTexture)block.GetTexture("_MainTex");
        Assert.Equal((960, 540), (texture.width, texture.height));
        // The layer texture is 960 by 540. _Settings holds three values and then the z of the
        // normalized (0.5, 0.5, -1) direction.
        Assert.Equal(new Vector4(0.5f, 5f, 3f, new Vector3(0.5f, 0.5f, -1f).normalized.z), quad.sharedMaterial.GetVector("_Settings"));
        Assert.Equal(Camera.main.transform.position.x, quad.transform.position.x, 3);

        // Disabling the effect removes the quad, the effect camera, the material and the temporary
        // texture.
        effect.enabled = false;
        Assert.Null(GameObject.Find("Metaball layer"));
        Assert.Null(GameObject.Find("Metaball Effect Cam"));
        Assert.True(quad.sharedMaterial == null);
        Assert.Equal(0, EngineHost.HeldTemporaryRenderTextures);

        // The element type of layers is only known at run time, so a two-element copy of layer 0
        // is built by reflection and set back before re-enabling.
        var layers = Host.Get<System.Array>(effect, "layers");
        var two = System.Array.CreateInstance(layers.GetType().GetElementType(), 2);
        two.SetValue(layers.GetValue(0), 0);
        two.SetValue(layers.GetValue(0), 1);
        Host.Set(effect, "layers", two);
        effect.enabled = true;
        EngineHost.Frame();
        Assert.NotNull(GameObject.Find("Metaball layer"));
        // With two layers, one frame adds two renders, three in all since the first count, and
        // each quad gets its own texture.
        Assert.Equal(3, EngineHost.CameraRenderCalls - renders);
        var quads = Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name == "Metaball layer");
        var textures = quads.Select(r => { var b = new MaterialPropertyBlock(); r.GetPropertyBlock(b); return b.GetTexture("_MainTex"); });
        Assert.Equal(2, textures.Distinct().Count());

        // Without a shader the effect switches itself off and builds nothing.
        var bare = new GameObject("NoShader");
        // The object stays inactive until layers are set, so enabling runs with everything in
        // place except a shader.
        bare.SetActive(false);
        bare.AddComponent<Camera>();
        var off = bare.AddComponent<MetaballEffect>();
        Host.Set(off, "layers", two);
        bare.SetActive(true);
        EngineHost.Frame();
        Assert.False(off.enabled);
        Assert.True(Host.Get<Camera>(off, "camEffect") == null);
    }

    [Fact]
    public void SpriteTiledGivesTheTilingAndItsRemainder()
    {
        var ground = GameObject.Find("Ground").GetComponent<SpriteRenderer>();
        // The ground's _SizeData is expected to hold 1/10.5 and -0.25, and _UvData the full 0 to 1
        // rectangle.
        Assert.Equal(new Vector4(1f / 10.5f, 1f, -0.25f, 0f), Block(ground, "_SizeData"));
        Assert.Equal(new Vector4(0f, 0f, 1f, 1f), Block(ground, "_UvData"));
    }

    [Fact]
    public void TheCaveShowsItsOilLevelAndAWaveWhileItDrains()
    {
        PlayLevel();
        var cave = Game.Caves[0];
        var display = cave.View.GetComponent<MeshRenderer>();
        RunTo(cave);
        // Before drilling, the wave value y is 0, and z and w hold 0.475 and 0.5.
        Assert.Equal(new Vector4(0f, 0f, 0.475f, 0.5f), Block(display, "_CaveData"));
        var props = new MaterialPropertyBlock();
        display.GetPropertyBlock(props);
        Assert.Equal(0.005f, props.GetFloat("_EdgeSmooth"), 5);

        Tap("Left/PipeButton(Clone)");
        float wave = 0f;
        // Frames are stepped, at most 200, until the view animates and its wave value turns
        // positive.
        for (int i = 0; i < 200 && !(cave.View.IsAnimating && wave > 0f); i++)
        {
            EngineHost.Frame();
            wave = Block(display, "_CaveData").y;
        }
        Assert.True(wave > 0f);
        var bounds = cave.View.Bounds;
        // x is the pipe's position across the cave bounds as a fraction. For example, a pipe a
        // quarter of the width from min.x gives 0.25.
        Assert.Equal((Game.Player.PipeSpawn.position.x - bounds.min.x) / bounds.size.x, Block(display, "_CaveData").x, 2);

        EngineHost.Run(4f);
        var settled = Block(display, "_CaveData");
        // Four seconds later the wave is gone and w has dropped to 0.1. FloatPair compares both
        // values within 0.001.
        Assert.Equal((0f, 0.1f), (settled.y, settled.w), new FloatPair());
    }

    class FloatPair : System.Collections.Generic.IEqualityComparer<(float, float)>
    {
        public bool Equals((float, float) a, (float, float) b) => Mathf.Abs(a.Item1 - b.Item1) < 1e-3f && Mathf.Abs(a.Item2 - b.Item2) < 1e-3f;
        /// <summary>
        /// A constant hash keeps tuples that differ only by rounding from hashing apart.
        /// </summary>
        public int GetHashCode((float, float) p) => 0;
    }

    /// <summary>The angle of a character quad's top edge, in degrees.</summary>
    static float TopAngle(Vector3[] vertices, int index)
    {
        // In TextMeshPro's quad order, vertices 1 and 2 are the top-left and top-right corners, so
        // their difference is the top edge.
        var edge = vertices[index + 2] - vertices[index + 1];
        return (float)(System.Math.Atan2(edge.y, edge.x) * 180.0 / System.Math.PI);
    }

    [Fact]
    public void TheTitleIsBentAlongItsCurveAgainWhenTheCurveChanges()
    {
        var title = GameObject.Find("Title").GetComponent<TMP_Text>();
        var warp = title.GetComponent<TextMeshWarp>();
        // The bent vertices are copied first, so the angles are measured on them, while each
        // character's place along the text is read after ForceMeshUpdate.
        var vertices = (Vector3[])title.textInfo.meshInfo[0].vertices.Clone();
        title.ForceMeshUpdate();
        var info = title.textInfo;
        float min = title.bounds.min.x, width = title.bounds.size.x;
        // Each quad's top edge follows the curve's slope at the character's place along the text.
        foreach (var c in info.characterInfo.Where(c => c.isVisible))
        {
            float t = ((info.meshInfo[0].vertices[c.vertexIndex].x + info.meshInfo[0].vertices[c.vertexIndex + 2].x) / 2f - min) / width;
            // The slope is a forward difference over a 0.0001 step, scaled by CurveScale and
            // divided by the width. For example, a rise of 0.0001 with scale 1 over width 10 gives
            // 0.1, about 5.7 degrees.
            float slope = (warp.VertexCurve.Evaluate(t + 0.0001f) - warp.VertexCurve.Evaluate(t)) * warp.CurveScale / (0.0001f * width);
            Assert.Equal((float)(System.Math.Atan(slope) * 180.0 / System.Math.PI), TopAngle(vertices, c.vertexIndex), 0);
        }
        var first = info.characterInfo[0];
        // The first character tilts up by more than 10 degrees and the last tilts down by more
        // than 10, so the curve rises and then falls.
        Assert.True(TopAngle(vertices, first.vertexIndex) > 10f);
        Assert.True(TopAngle(vertices, info.characterInfo[info.characterCount - 1].vertexIndex) < -10f);
        EngineHost.Run(0.1f);
        vertices = title.textInfo.meshInfo[0].vertices;

        float before = vertices[first.vertexIndex + 1].y;
        var keys = warp.VertexCurve.keys;
        // Changing a key and assigning the keys back is expected to bend the text again on the
        // next update.
        keys[1].value = 2f;
        warp.VertexCurve.keys = keys;
        EngineHost.Run(0.1f);
        Assert.NotEqual(before, title.textInfo.meshInfo[0].vertices[first.vertexIndex + 1].y);
    }

    [Fact]
    public void TheDialogueTapAreaDrawsNothingAndTheCharacterPlaysOneSequence()
    {
        var character = GameObject.Find("Character").GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0);
        Assert.Equal("idle", character.Animation.Name);
        Assert.True(character.Loop);
        // The dialogue character loops idle, and the Seagull sound has played exactly once.
        Assert.Single(AudioHost.Played, "Seagull");

        StartMenu.Instance.ButtonTutorial();
        EngineHost.Frame();
        // The tap area builds no vertices, yet it still takes the tap that moves the dialogue on.
        Assert.Equal(0, EngineHost.VertexCount(GameObject.Find("DialogueNext").GetComponent<Graphic>()));
        Tap("DialogueNext");
        Assert.Contains("Press Play to start.", Screen);
    }
}
