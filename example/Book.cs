// Does Unity's part for the book: builds the scene's objects under the names the script looks up,
// sets what the scene's inspector would set, starts FlipGameScene2, runs frames and passes on the
// user's touches and clicks, one action a line from standard input.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Book
{
    /// <summary>
    /// Seconds of frames run after start-up and after each action: Frames.Run rounds 0.2 / 0.02 to
    /// 10 frames.
    /// </summary>
    const float Pause = 0.2f;
    /// <summary>
    /// The script instance made by Build. Touch points every button at its GameObject, so it must
    /// exist before the first Touch call.
    /// </summary>
    static FlipGameScene2 scene;
    static GameObject root, canvas;
    static InputField codeInput;

    public static void Main()
    {
        // Must be set before any WWW is made, since WWW reads this variable in its constructor to
        // send the API host's requests to the local server.
        Environment.SetEnvironmentVariable("FLIPBOOK_API_URL", AppServer.Start());
        Build();
        // The script's Start runs on the first of these frames, so every field Build assigns is
        // already in place by then.
        Frames.Run(Pause);
        for (string line; (line = Console.ReadLine()) != null;)
            if (line.Trim() != "")
                Do(line);
    }

    /// <summary>
    /// The parent setter moves the object from the root list into its parent's children.
    /// GameObject.Find skips an inactive object together with everything under it.
    /// </summary>
    static GameObject Make(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.parent = parent?.transform;
        go.SetActive(active);
        return go;
    }

    static GameObject Image(string name, GameObject parent, bool active = true)
    {
        var go = Make(name, parent, active);
        go.AddComponent<ImageView>();
        return go;
    }

    /// <summary>
    /// Only the release message is set here. Button skips empty messages, so press and drag do
    /// nothing unless the caller sets them, as it does for slidebutton.
    /// </summary>
    static Button Touch(string name, GameObject parent, string releaseMessage, bool active = true)
    {
        var button = Make(name, parent, active).AddComponent<Button>();
        button.target = scene.gameObject;
        button.releaseMessage = releaseMessage;
        return button;
    }

    /// <summary>A fresh scene with the script added to it; Start runs on the first frame.</summary>
    public static FlipGameScene2 Build()
    {
        Frames.Reset();
        root = Make("root", null);
        canvas = Make("canvas", null);
        // AddComponent runs Awake at once, but Start waits for a frame, so the fields assigned
        // below are set before Start reads them.
        scene = new GameObject("FlipGameScene2").AddComponent<FlipGameScene2>();

        var boardall = Make("boardall", root);
        Make("boardbg0", boardall);
        Make("boardbg1", boardall);
        var boardbg2 = Make("boardbg2", boardall);
        for (int i = 0; i < 2; i++)
        {
            var board = Make("flipboard" + i, boardbg2);
            // Only the first board is visible. The second starts at zero scale, which Look and Tap
            // treat as hidden.
            board.transform.localScale = i == 0 ? Vector3.one * 1.332043f : Vector3.zero;
            Image("carda" + i, board);
            var part = Make("flippart" + i, board);
            foreach (var name in new[] { "cardb", "cardc", "shadow" })
                Image(name + i, part);
        }
        foreach (var name in "animate0 animate1 title1_cn title1_en title2_cn title2_en finger maskend masktop".Split(' '))
            Image(name, root);
        Touch("fingerbu", root, "guideButtonPressed");
        var slide = Touch("slidebutton", root, "releaseCard");
        slide.pressMessage = "pressCard";
        slide.slideMessage = "slide";
        scene.cover = Make("cover", root);
        Image("title", scene.cover);
        Image("fingertip", scene.cover);
        scene.coverButton = Touch("coverButton", canvas, "nextButtonPressed", false).gameObject;
        scene.pre = Touch("pre", canvas, "prevButtonPressed", false).gameObject;
        scene.next = Touch("next", canvas, "nextButtonPressed", false).gameObject;
        scene.menubutton = Make("menubutton", canvas, false);

        // Grid children 7 and 8 are cover4 and cover5; "free" is the last.
        var menu = Make("menuScrollRect", canvas, false);
        menu.transform.localPosition = new Vector3(-1024, 0, 0);
        scene.menuScrollRect = menu.transform;
        var grid = Make("Grid", Make("ScrollRect", menu));
        foreach (var name in new[] { "menuback", "coveritem", "purchase", "restorepurchase" })
            Make(name, grid);
        // Six cover entries, each with a lock child that is active from cover4 on: page 3 gives an
        // inactive lock, page 4 an active one.
        for (int page = 1; page < 7; page++)
            Make("lock", Make("cover" + page, grid), page >= 4);
        Make("free", grid);

        scene.QcodeTip = Make("QcodeTip", canvas, false);
        // Nothing here adds a listener to this InputField, so a type action reaches the script
        // only through a listener the script adds to onEndEdit.
        codeInput = Make("codeinput", Image("Image", scene.QcodeTip)).AddComponent<InputField>();
        scene.purchaseTip = Make("purchaseTip", canvas, false);
        scene.bgEnd = Make("bgEnd", canvas, false);
        Image("star", scene.bgEnd, false);
        Image("goodtip", scene.bgEnd).transform.localScale = Vector3.zero;

        // WWW on a file reads only the image's size. If cover.jpg is not beside the program,
        // texture is null and Look prints a dash for it.
        ImageView.Find("carda0").texture = new WWW("file://" + Path.Combine(AppContext.BaseDirectory, "cover.jpg")).texture;
        return scene;
    }

    /// <summary>One user action, then a user's pause of frames.</summary>
    public static void Do(string line)
    {
        Console.WriteLine("> " + line);
        // Splits into at most two parts, so the argument keeps its spaces: "type ab cd" gives the
        // text "ab cd".
        var words = line.Trim().Split(' ', 2);
        var arg = words.Length > 1 ? words[1] : "";
        // An exception from the script or from float.Parse is logged, and the pause below still
        // runs.
        try
        {
            switch (words[0])
            {
                case "press": Send("slidebutton", "OnMouseDown"); break;
                case "drag":
                    // The shared pointer moves first, so Button's slideOffset is exactly (0, DY,
                    // 0): after press, "drag 30" gives a y offset of 30.
                    Input.mousePosition += new Vector3(0, float.Parse(arg), 0);
                    Send("slidebutton", "OnMouseDrag");
                    break;
                case "release": Send("slidebutton", "OnMouseUp"); break;
                case "next": Tap("coverButton", "next"); break;
                case "prev": Tap("pre"); break;
                case "guide": Tap("fingerbu"); break;
                case "click": scene.OnButtonClick(arg); break;
                case "focus": codeInput.isFocused = true; break;
                case "type":
                    codeInput.text = arg;
                    codeInput.isFocused = false;
                    codeInput.onEndEdit.Invoke(arg);
                    break;
                // wait and look skip the pause below. "wait 1" runs Math.Round(1 / 0.02) = 50
                // frames.
                case "wait": Frames.Run(float.Parse(arg)); return;
                case "look": Look(); return;
                default:
                    Console.WriteLine("actions: press, drag DY, release, next, prev, guide, click NAME, focus, type TEXT, wait SECONDS, look");
                    return;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        Frames.Run(Pause);
    }

    static void Send(string name, string message) => GameObject.Find(name)?.SendMessage(message);

    /// <summary>Taps the first of the buttons that is shown.</summary>
    static void Tap(params string[] names)
    {
        // The order of the names is the order of preference. An active object at zero scale counts
        // as not shown.
        var button = names.Select(GameObject.Find).FirstOrDefault(go => go != null && !go.transform.localScale.Equals(Vector3.zero));
        if (button == null)
        {
            Console.WriteLine(string.Join(" or ", names) + " is not shown");
            return;
        }
        button.SendMessage("OnMouseDown");
        button.SendMessage("OnMouseUp");
    }

    /// <summary>Prints each image shown, the panels and buttons that are open, and the music.</summary>
    static void Look()
    {
        Look(root.transform);
        Look(canvas.transform);
        var open = new[] { "cover", "coverButton", "pre", "next", "menubutton", "menuScrollRect", "QcodeTip", "purchaseTip", "bgEnd" };
        // A name counts as open when GameObject.Find finds it, that is when it and all its
        // ancestors are active. Its scale is not checked here.
        Console.WriteLine("open: " + string.Join(" ", open.Where(name => GameObject.Find(name) != null)));
        var music = SoundMgr.bgSoundSource;
        Console.WriteLine($"music: {music.clip?.name}, loop {music.loop}, volume {music.volume}");
    }

    static void Look(Transform t)
    {
        // The whole subtree of a hidden object is skipped, whether the object is inactive or at
        // zero scale.
        if (!t.gameObject.activeSelf || t.localScale.Equals(Vector3.zero))
            return;
        var view = t.GetComponent<ImageView>();
        if (view != null && !view.hidden)
            Console.WriteLine($"image {view.name}: {(view.texture ? view.texture.name : "-")} {view.width}x{view.height} opacity {view.opacity:0.##} at {t.localPosition}");
        for (int i = 0; i < t.childCount; i++)
            Look(t.GetChild(i));
    }
}
