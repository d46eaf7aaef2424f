using System.Collections.Generic;
using System.Threading;
using GameModel;
using Lean.Touch;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Jobs 14 to 22: the scripts that need only the engine, run by the player loop.
public class EngineScriptsTests : EngineTest
{
    [Fact]
    public void GesturesReportHitObjectsDragPinchTapsAndWheel()
    {
        // The camera sits ten units back along -z, so the first touch's ray can reach the cube at
        // the origin.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        Add<BoxCollider>("Cube");
        Add<LeanTouch>();
        var gestures = Add<GestureEventSystem>();
        var begun = new List<string>();
        var pinches = new List<float>();
        // Records the start object's name followed by the finger count; a null start object leaves
        // only the count, giving "2".
        gestures.OnDragBegin = d => begun.Add(d.StartObject?.name + d.FingerCount);
        gestures.OnPinch = p => pinches.Add(p.Value);
        Input.SetTouch(0, new Vector2(640, 360));
        Run();
        // A second finger pressed on empty space: no start object, two fingers.
        Input.SetTouch(1, new Vector2(10, 10));
        Run();
        Assert.Equal(new[] { "Cube1", "2" }, begun);
        Input.SetTouch(0, new Vector2(600, 300));
        Input.SetTouch(1, new Vector2(50, 70));
        // The fingers move closer: their distance drops from about 720.7 (630, 350 apart) to about
        // 596.2 (550, 230 apart), a scale near 0.83. The angle between them changes from about
        // 29.1 to 22.7 degrees, which is why the twist is non-zero.
        Run();
        Assert.Equal(2, gestures.fingersCount);
        Assert.True(gestures.pinchScale < 1f);
        Assert.Equal(gestures.pinchScale, pinches[0]);
        Assert.NotEqual(0f, gestures.twistDegrees);
        // Two quick taps of one finger count 1, then 2; the wheel scrolled up pinches in.
        var taps = new List<int>();
        gestures.OnTap = t => taps.Add(t.FingerCount);
        Input.ReleaseTouch(0);
        Input.ReleaseTouch(1);
        // Two frames with no touches end the two-finger gesture before the mouse taps begin.
        Run(2);
        for (int i = 0; i < 2; i++)
        {
            Input.SetMouseButton(0, true);
            Run();
            Input.SetMouseButton(0, false);
            Run();
        }
        Assert.Equal(new[] { 1, 2 }, taps);
        // A wheel scroll up reports a pinch below 1, and pinchRatio is the reciprocal of
        // pinchScale.
        Input.SetMouseScroll(new Vector2(0, 1));
        Run();
        Assert.True(pinches[1] < 1f);
        Assert.Equal(1f / gestures.pinchScale, gestures.pinchRatio);
    }

    [Fact]
    public void CapsuleCastFromBoundsHitsOnlyWhatLiesAhead()
    {
        var cast = Add<Capcasttest>();
        // A 4 x 1 x 3 box gives the radius and distance checked below; with nothing else in the
        // scene no debug lines are drawn.
        cast.gameObject.AddComponent<BoxCollider>().size = new Vector3(4, 1, 3);
        Run();
        Assert.Equal(0.501f, cast.radius, 4);
        Assert.Equal(1.998f, cast.dist, 4);
        Assert.Empty(Debug.Lines);
        // The wall at z 1.9 lies within the 1.998 distance reported on the first frame, and the
        // next frame draws two debug lines.
        Add<BoxCollider>("Wall").transform.position = new Vector3(0, 0, 1.9f);
        Run();
        Assert.Equal(2, Debug.Lines.Count);
    }

    [Fact]
    public void NavMeshSourceTagCollectsBoxesWithMirroredScale()
    {
        var root = new GameObject("Mirrored");
        // An x scale of -3 with a box of size 2 gives a source size of 6 on x: the magnitude is
        // used and the sign is dropped.
        root.transform.localScale = new Vector3(-3, 1, 1);
        var box = new GameObject("Box").AddComponent<BoxCollider>();
        box.transform.SetParent(root.transform, false);
        box.size = new Vector3(2, 2, 2);
        var tag = root.AddComponent<NavMeshSourceTag>();
        var sources = new List<NavMeshBuildSource>();
        NavMeshSourceTag.Collect(ref sources);
        Assert.Equal(NavMeshBuildSourceShape.Box, sources[0].shape);
        Assert.Equal(new Vector3(6, 2, 2), sources[0].size);
        tag.enabled = false;
        // The list held one source before this call and is empty after it, so Collect replaces the
        // list's contents rather than appending to them.
        NavMeshSourceTag.Collect(ref sources);
        Assert.Empty(sources);
        tag.enabled = true;
        // Deactivating and reactivating the object re-registers the enabled tag, so the next
        // Collect finds it again.
        root.SetActive(false);
        root.SetActive(true);
        NavMeshSourceTag.Collect(ref sources);
        Assert.Single(sources);
    }

    [Fact]
    public void PostEffectMaterialComesFromShader()
    {
        var effect = Add<PostEffectBase>();
        // Adding the effect also gives its object a Camera; the material stays null until a shader
        // is set, then it is created with DontSave and the same instance is returned on every
        // read.
        Assert.NotNull(effect.GetComponent<Camera>());
        Assert.Null(effect._Material);
        effect.shader = Shader.Find("Hidden/Blur");
        Assert.Equal("Hidden/Blur", effect._Material.shader.name);
        Assert.Equal(HideFlags.DontSave, effect._Material.hideFlags);
        Assert.Same(effect._Material, effect._Material);
    }

    [Fact]
    public void AnimAndDeleteHidesAfterLifeSecondsAndIsReused()
    {
        var anim = Add<AnimAndDelete>();
        anim.LifeSeconds = 0.1f;
        Run(4);
        Assert.True(anim.gameObject.activeSelf);
        Run(2);
        Assert.False(anim.gameObject.activeSelf);
        // Reset shows the object again at the given position and restarts its lifetime, so four
        // more frames leave it visible.
        anim.Reset(new Vector3(1, 2, 3));
        Assert.True(anim.gameObject.activeSelf);
        Assert.Equal(new Vector3(1, 2, 3), anim.transform.position);
        Run(4);
        Assert.True(anim.gameObject.activeSelf);
    }

    [Fact]
    public void MeshCollidersGoOnEveryDescendant()
    {
        var root = new GameObject("Root");
        var child = new GameObject("Child");
        child.transform.SetParent(root.transform);
        new GameObject("Grandchild").transform.SetParent(child.transform);
        root.AddComponent<CreateMeshColider>();
        // Colliders go on the child and the grandchild but not on the root holding the script,
        // which gives two.
        Run();
        Assert.Null(root.GetComponent<MeshCollider>());
        Assert.Equal(2, root.GetComponentsInChildren<MeshCollider>().Length);
    }

    [Fact]
    public void ScrollRectPlusEventsFollowTheBaseDrag()
    {
        var scroll = Add<ScrollRectPlus>("Scroll");
        scroll.content = new GameObject("Content").AddComponent<RectTransform>();
        var seen = new List<string>();
        scroll.OnDragBegin.AddListener(e => seen.Add("begin"));
        scroll.OnDragMove.AddListener(e => seen.Add("move " + scroll.content.anchoredPosition));
        scroll.OnDragEnd.AddListener(e => seen.Add("end"));
        // A drag of 40 units in two steps moves the content 20 units per step, and each move event
        // sees the content's position after that step.
        Engine.PointerDrag(scroll.gameObject, new Vector2(0, 0), new Vector2(0, 40), 2);
        Assert.Equal(new[] { "begin", "move (0.00, 20.00)", "move (0.00, 40.00)", "end" }, seen);
    }

    [Fact]
    public void TogglePlusDropsClicksWithinTheCooldown()
    {
        var toggle = Add<TogglePlus>("Toggle");
        var events = new List<string>();
        toggle.showEvent.AddListener(v => events.Add("show " + v));
        toggle.hideEvent.AddListener(v => events.Add("hide " + v));
        toggle.onTogglePlusSelectedEvent.AddListener(id => events.Add("id " + id));
        // The two immediate clicks produce exactly the three events listed below, and the toggle
        // ends on.
        Engine.PointerClick(toggle.gameObject, Vector2.zero);
        Engine.PointerClick(toggle.gameObject, Vector2.zero);
        Assert.True(toggle.isOn);
        Assert.Equal(new[] { "show True", "hide False", "id 0" }, events);
        // Thread.Sleep takes milliseconds, so DisabledCD is treated as milliseconds; the extra 50
        // ms makes sure the cooldown has passed before the third click.
        Thread.Sleep(TogglePlus.DisabledCD + 50);
        Engine.PointerClick(toggle.gameObject, Vector2.zero);
        Assert.False(toggle.isOn);
        Engine.PointerClick(toggle.gameObject, new Vector2(0, 0), PointerEventData.InputButton.Right);
        // The third click and the right click together add three more events, for six in all.
        Assert.Equal(6, events.Count);
    }

    class Single : SingletonBase<Single>
    {
    }

    class Reader : MonoBehaviour
    {
        /// <summary>
        /// Reads Instance from Awake, which lets the test read the singleton before the singleton's
        /// own Awake has run.
        /// </summary>
        void Awake() { _ = Single.Instance; }
    }

    [Fact]
    public void SingletonKeepsTheFirstAndDestroysDuplicates()
    {
        // With no instance in the scene, reading Instance creates a new object named after the
        // type.
        Single first = Single.Instance;
        Assert.Equal("Single", first.name);
        var duplicate = Add<Single>("Duplicate");
        Run();
        Assert.Same(first, Single.Instance);
        // The duplicate is destroyed within one frame; comparing it to null uses the engine's
        // destroyed-object check.
        Assert.True(duplicate == null);
        // A scene singleton read by another script before its own Awake stays.
        Object.Destroy(first.gameObject);
        Run();
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        // Reader is added before Single, so when the object is activated its Awake can read
        // Instance before Single's Awake runs.
        scene.AddComponent<Reader>();
        Single inScene = scene.AddComponent<Single>();
        scene.SetActive(true);
        Run();
        Assert.Same(inScene, Single.Instance);
        Assert.True(inScene != null);
    }

    [Fact]
    public void TestForeachLogsRendererNames()
    {
        var root = Add<MeshRenderer>("Body");
        new GameObject("Empty").transform.SetParent(root.transform);
        var skin = new GameObject("Skin").AddComponent<SkinnedMeshRenderer>();
        skin.transform.SetParent(root.transform);
        root.gameObject.AddComponent<TestForeach>();
        skin.gameObject.AddComponent<TestSkinnedMesh>();
        // Only objects with a renderer are logged: Empty is skipped, and Skin appears once even
        // though it also carries TestSkinnedMesh.
        Run();
        Assert.Equal(new[] { "Log: Body", "Log: Skin" }, Engine.Log);
    }

    [Theory]
    [InlineData("{\"a\":[1,2]}", "{\n    \"a\": [\n        1,\n        2\n    ]\n}")]
    [InlineData("{\"s\":\"x,{y}:\\\"z\"}", "{\n    \"s\": \"x,{y}:\\\"z\"\n}")]
    [InlineData("[\"a\\\\\",1]", "[\n    \"a\\\\\",\n    1\n]")]
    public void JsonHelperIndentsOutsideQuotedAndEscapedStrings(string json, string expected)
    {
        // Indents by four spaces, breaks lines after commas and brackets, and writes ": " after
        // keys. Commas, braces and colons inside quoted strings are left alone; an escaped quote
        // does not end a string, while a quote after an escaped backslash does. The expected text
        // uses \n and is converted to the platform newline before comparing.
        Assert.Equal(expected.Replace("\n", System.Environment.NewLine), JsonHelper.FormatJson(json));
    }
}
