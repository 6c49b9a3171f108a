/*
 * Runs scene scripts inside the test process, where engine state such as Application paths and
 * platform, Input keys and mouse, Event.current and Gizmos lines is static and set directly by the
 * tests. The constructor gives Application.dataPath a fresh folder, puts stubs/browser first on
 * PATH and captures standard error into log, where the assertions look for logged values.
 * Host.Frame runs one frame of the scripts. Dispose destroys what Make created and resets the
 * shared statics for the next test, since tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Plugins;
using com.game.map.Core;
using UnityEngine;
using Xunit;
using static Repo;
using Object = UnityEngine.Object;

/// <summary>TestShot, UnMoveableArea and InputUtil, run in-process through the engine and NGUI stand-ins.</summary>
public class SceneScriptTests : IDisposable
{
    readonly List<GameObject> made = new List<GameObject>();
    readonly StringWriter log = new StringWriter();
    readonly TextWriter error = Console.Error;

    public SceneScriptTests()
    {
        // stubs/browser goes first on PATH so that a program started by the shot code is found
        // there; the third test strips it out again.
        Environment.SetEnvironmentVariable("PATH", Path("stubs/browser") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Application.dataPath = Temp();
        Application.platform = RuntimePlatform.WindowsEditor;
        // Console.Error is swapped for log so the tests can search what the scripts write; Dispose
        // puts the old writer back.
        Console.SetError(log);
    }

    public void Dispose()
    {
        Console.SetError(error);
        // Destroying and then running one frame completes the removal. isPlaying and Event.current
        // are static, so they are reset here for the next test.
        made.ForEach(Object.Destroy);
        Host.Frame();
        Application.isPlaying = true;
        Event.current = null;
    }

    GameObject Make(string name)
    {
        GameObject go = new GameObject(name);
        made.Add(go);
        return go;
    }

    TestShot Shot(string scene)
    {
        GameObject eye = Make("camera");
        // The camera sits at (10, 20, -10); the points logged in the first test are expected
        // relative to this position.
        eye.transform.localPosition = new Vector3(10, 20, -10);
        TestShot shot = Make("shot").AddComponent<TestShot>();
        shot.Init(scene, eye.AddComponent<Camera>());
        return shot;
    }

    static string Shots => Application.dataPath + "/Configs/Shot";

    /// <summary>
    /// Presses at (5, 5) and releases at (5 + x, 5 + y). A 60 by 80 drag, exactly 100 pixels long,
    /// must not shoot, while 101 along either axis must.
    /// </summary>
    static void Drag(TestShot shot, float x, float y)
    {
        Input.mousePosition = new Vector3(5, 5, 0);
        shot.gameObject.SendMessage("OnPress", true);
        Input.mousePosition = new Vector3(5 + x, 5 + y, 0);
        shot.gameObject.SendMessage("OnPress", false);
    }

    [Fact]
    public void F1WhilePlayingSavesTheShotAndLogsWhatTheCameraMaps()
    {
        Shot("map01");
        Input.keysDown.Add(KeyCode.F1);
        Host.Frame();
        Assert.True(File.Exists(Shots + "/map01.png"));
        string text = log.ToString();
        Assert.Contains(">map01<", text);
        // Each logged value is wrapped in > and <, so these substrings match whole values only.
        Assert.Contains(">5<", text);
        Assert.Contains(">(10.0, 20.0, -9.0)<", text);
        Assert.Contains(">(1.1, 15.0, -9.0)<", text);
        Assert.Contains(">(18.9, 25.0, -9.0)<", text);
    }

    [Fact]
    public void AnEditorKeyEventOrADragOfOver100PixelsShootsAndReplacesTheScenesImage()
    {
        TestShot shot = Shot("map02");
        Application.isPlaying = false;
        // With isPlaying off, the key is taken from Event.current instead of Input.keysDown.
        Event.current = new Event { rawType = EventType.KeyDown, keyCode = KeyCode.F1 };
        Host.Frame();
        Assert.True(File.Exists(Shots + "/map02.png"));
        File.Delete(Shots + "/map02.png");
        Event.current = null;
        Drag(shot, 60, 80);
        Assert.False(File.Exists(Shots + "/map02.png"));
        Drag(shot, 0, 101);
        Assert.True(File.Exists(Shots + "/map02.png"));
        Drag(shot, -101, 0);
        // The later drags rewrite the same map02.png rather than adding files, so the folder holds
        // a single image.
        Assert.Single(Directory.GetFiles(Shots));
    }

    [Fact]
    public void OffTheWindowsEditorShotsStartNoFileBrowserAndKeepTheirPath()
    {
        // Without stubs/browser on PATH, the shot must still work off the Windows editor.
        Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH").Replace(Path("stubs/browser") + ":", ""));
        Application.persistentDataPath = Temp();
        Application.platform = RuntimePlatform.Android;
        Shot("map03");
        Input.keysDown.Add(KeyCode.F1);
        Host.Frame();
        // On Android the image is written to persistentDataPath.
        Assert.True(File.Exists(Application.persistentDataPath + "/map03.png"));
        Assert.Contains(">map03<", log.ToString());
        Application.platform = RuntimePlatform.LinuxPlayer;
        for (int i = 0; i < 2; i++)
        {
            Input.keysDown.Add(KeyCode.F1);
            Host.Frame();
        }
        // On the Linux player the image is expected at the root folder, and it is deleted so that
        // later runs start clean.
        Assert.True(File.Exists("/map03.png"));
        File.Delete("/map03.png");
    }

    [Fact]
    public void TheAreaBlocksItsRectangleEdgesIncludedAndDrawsTheSameOutline()
    {
        GameObject go = Make("area");
        go.transform.localPosition = new Vector3(2, 3, 0);
        UnMoveableArea area = go.AddComponent<UnMoveableArea>();
        area.CenterY = 1;
        area.Width = 4;
        area.Height = 2;
        UnMoveRect rect = area.InitUnMoveableRect();
        // With position (2, 3), CenterY 1 and a size of 4 by 2, the test expects x from 1 to 5 and
        // y from 3 to 5.
        Assert.Equal((1f, 5f, 3f, 5f), (rect.MinX, rect.MaxX, rect.MinY, rect.MaxY));
        // Both edges count as inside, as (5, 5) and (1, 3) show, while points just past them do
        // not.
        Assert.True(rect.Contains(new Vector2(5, 5)));
        Assert.True(rect.Contains(new Vector2(1, 3)));
        Assert.False(rect.Contains(new Vector2(5.01f, 4)));
        Assert.False(rect.Contains(new Vector2(3, 2.99f)));
        Gizmos.lines.Clear();
        go.SendMessage("OnDrawGizmos");
        Assert.Equal(Color.green, Gizmos.color);
        // The gizmo outline walks the same four corners in turn: left edge, top, right, bottom.
        Assert.Equal("(1.0, 3.0, 0.0)(1.0, 5.0, 0.0) (1.0, 5.0, 0.0)(5.0, 5.0, 0.0) (5.0, 5.0, 0.0)(5.0, 3.0, 0.0) (5.0, 3.0, 0.0)(1.0, 3.0, 0.0)",
            string.Join(" ", Gizmos.lines.Select(line => line.Key.ToString() + line.Value)));
    }

    [Fact]
    public void InputFiltersDropEmojiAndFindSpacesAndUnrecognizedText()
    {
        UIInput input = Make("input").AddComponent<UIInput>();
        // Letters are mixed with a surrogate-pair emoji and four single-character symbols, and the
        // filter must drop all five.
        input.value = "a😀b☀c⬅d↗e⏩f";
        InputUtil.FilterEmoji(input);
        Assert.Equal("abcdef", input.value);
        Assert.True(InputUtil.HasSpace("a b"));
        Assert.True(InputUtil.HasSpace("a\tb"));
        Assert.False(InputUtil.HasSpace("ab"));
        Assert.False(InputUtil.HasUnrecognizedChar("中文"));
        Assert.False(InputUtil.HasUnrecognizedChar("abc"));
        Assert.True(InputUtil.HasUnrecognizedChar("😀"));
        // An empty string counts as unrecognized, as an emoji does, while Chinese and ASCII
        // letters pass.
        Assert.True(InputUtil.HasUnrecognizedChar(""));
    }
}
