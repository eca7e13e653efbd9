// The example: a console program that does the engine's part for GameManager. It builds the scene's
// objects with blank placeholder art, runs frames at 60 per second, fires the events that the scene's
// clips, colliders and buttons would, and takes one command a line from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Lane
{
    /// <summary>
    /// The events of the animation clips, in order; each fires half a second after the one before.
    /// </summary>
    static readonly Dictionary<string, string[]> clipEvents = new Dictionary<string, string[]>
    {
        { "LoadForTheFirstTime", new[] { "CreatePins", "GoToHomePosition" } },
        { "CleanAndReload", new[] { "CreatePins", "GoToScoreboardPosition" } },
        { "HoldAndClean", new[] { "GoToScoreboardPosition" } },
        { "FeedBall", new[] { "FeedCompleted" } },
        { "Throw", new[] { "ThrowBallFromHand" } }
    };

    /// <summary>
    /// 90 degrees about x: a pin lying on the lane.
    /// </summary>
    static readonly Quaternion fallen = new Quaternion(0.7071f, 0, 0, 0.7071f);

    public readonly GameManager game;

    /// <summary>
    /// Builds the scene and starts the game, as launching the app does.
    /// </summary>
    public Lane()
    {
        // A launch starts the engine's clock afresh.
        Time.time = Time.realtimeSinceStartup = 0;
        Time.timeScale = 1;
        game = new GameObject("GameManager").AddComponent<GameManager>();

        GameObject camera = new GameObject("Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioSource>();
        game.cameraTransform = camera.transform;
        game.feedingPos = new GameObject("FeedingPos");
        game.feedingPos.transform.position = new Vector3(-56, 4, -156);

        game.rootAnimation = Animated("Player");
        game.rootTransform = game.rootAnimation.transform;
        game.rootTransform.position = new Vector3(-56, 0, -152);
        game.headAnimation = Animated("Head");
        game.playerNumberAnimation = Animated("Banner");
        game.playerNumberAnimation.gameObject.AddComponent<Text>();
        game.logoAnimation = Animated("Logo");
        game.menuAnimation = Animated("Menu");
        game.strikeAnimation = Animated("Strike");
        game.spareAnimation = Animated("Spare");
        game.splitAnimation = Animated("Split");
        game.ballChangeAnimation = Animated("BallChange");

        game.newBallButton = Hidden("New ball");
        game.continueButton = Hidden("Continue");
        game.pinLight = Hidden("Light");
        game.musicButton = new GameObject("Music");
        Hidden("Mute").transform.parent = game.musicButton.transform;
        game.musicAS = game.musicButton.AddComponent<AudioSource>();
        AudioClip[] tracks = Art<AudioClip>("Track", 2);
        game.musics = new[] { tracks[0], tracks[1], null };
        game.sounds = Art<AudioClip>("Sound", 3);

        game.ballMaterial = new Material();
        game.ballTextures = Art<Texture>("Ball", 3);
        game.ballSprites = Art<Sprite>("Ball", 3);
        game.selectedBall = new GameObject("SelectedBall").AddComponent<Image>();
        game.ballPrefab = new GameObject("Ball");
        game.ballPrefab.AddComponent<Rigidbody>();
        game.labutsPrefab = new GameObject("Pins");
        game.uiPins = new GameObject("UIPins").transform;
        game.uiPins.gameObject.AddComponent<CanvasGroup>();

        for (int i = 1; i <= 10; i++)
        {
            GameObject pin = Child("Pin" + i, game.labutsPrefab.transform);
            pin.tag = "Pin";
            pin.AddComponent<Rigidbody>();
            Child("Pin" + i, game.uiPins).AddComponent<Image>();
        }

        game.scoreBoard = new GameObject("Scoreboard").AddComponent<RectTransform>();
        new GameObject("PlayerOrder").AddComponent<RectTransform>().parent = game.scoreBoard;
        new GameObject("ShootOrder").AddComponent<RectTransform>().parent = game.scoreBoard;

        for (int p = 1; p <= 3; p++)
        {
            Transform row = Child("Player" + p, game.scoreBoard).transform;
            row.gameObject.SetActive(false);
            Child("Name", row).AddComponent<Text>();

            for (int s = 1; s <= 10; s++)
            {
                Transform shoot = Child("Shoot" + s, row).transform;

                foreach (string box in new[] { "Score", "Special", "Total", "Final" })
                {
                    Child(box, shoot).AddComponent<Text>();
                }
            }
        }

        game.gameObject.SendMessage("Start");
    }

    public static void Main()
    {
        Lane lane = new Lane();
        lane.Frames(3);
        lane.Show();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }

            lane.Do(line);
        }
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent;
        return child;
    }

    static GameObject Hidden(string name)
    {
        GameObject hidden = new GameObject(name);
        hidden.SetActive(false);
        return hidden;
    }

    /// <summary>
    /// Blank placeholder art: count objects named prefix1, prefix2, ...
    /// </summary>
    static T[] Art<T>(string prefix, int count) where T : UnityEngine.Object, new()
    {
        return Enumerable.Range(1, count).Select(i => new T { name = prefix + i }).ToArray();
    }

    Animation Animated(string name)
    {
        Animation animation = new GameObject(name).AddComponent<Animation>();
        animation.played = clip =>
        {
            string[] events;
            if (clipEvents.TryGetValue(clip, out events))
            {
                for (int i = 0; i < events.Length; i++)
                {
                    game.Invoke(events[i], 0.5f * (i + 1));
                }
            }
        };
        return animation;
    }

    /// <summary>
    /// Runs frames at 60 per second: the clock, the due invokes, then GameManager.Update.
    /// </summary>
    public void Frames(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds * 60); i++)
        {
            Time.Advance(1 / 60f);
            game.RunDueInvokes();
            game.gameObject.SendMessage("Update");
        }
    }

    /// <summary>
    /// One frame with one finger down at (x, y), in the given phase.
    /// </summary>
    public void TouchAt(TouchPhase phase, float x, float y)
    {
        Input.touches = new[] { new Touch { fingerId = 0, phase = phase, position = new Vector2(x, y) } };
        Frames(1 / 60f);
        Input.touches = new Touch[0];
    }

    /// <summary>
    /// Takes one command line, runs a few seconds of frames and shows what the player sees.
    /// </summary>
    public void Do(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        float[] a = new float[Math.Max(words.Length - 1, 0)];
        bool numbers = Enumerable.Range(0, a.Length).All(i => float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out a[i]));
        bool none = numbers && a.Length == 0;
        bool one = numbers && a.Length == 1;

        switch (words.Length > 0 ? words[0] : string.Empty)
        {
            case "players" when one && Whole(a[0], 1, 3): game.SetGamePlayers((int)a[0]); break;
            case "control" when one && Whole(a[0], 0, 1): game.SetControlMethod((int)a[0]); break;
            case "next" when none: game.NextBall(); break;
            case "prev" when none: game.PreviousBall(); break;
            case "music" when none: game.ChangeMusic(); break;
            case "info" when none: game.OpenInfo(); break;
            case "start" when none: game.StartGame(); break;
            case "menu" when none: game.GoToMenu(); break;
            case "tilt" when one: Input.acceleration.x = a[0]; break;
            case "newball" when none && game.newBallButton.activeSelf: game.LateBallInTrigger(); break;
            case "continue" when none && game.continueButton.activeSelf: game.GoToHomePosition(); break;
            case string c when (c == "throw" || c == "stuck") && numbers && a.Length > 0 && a.Skip(1).All(p => Whole(p, 1, 10)): Throw(a, c == "throw"); break;

            default:
                Console.WriteLine("not a command, or not now: " + line);
                return;
        }

        Frames(3);
        Show();
    }

    static bool Whole(float n, int min, int max) => n % 1 == 0 && n >= min && n <= max;

    /// <summary>
    /// A finger swipes a[0] px up from the middle of the screen while the phone's y tilt swings with
    /// it (1/320 of that a frame, which gives both control methods about the same speed). Half a second
    /// after the ball leaves the hand, the pins a[1..] fall and, unless it is stuck, the ball drops into
    /// the pit. With no ball thrown (the game not ready), nothing falls.
    /// </summary>
    void Throw(float[] a, bool reachesPit)
    {
        float x = Screen.width / 2f, y = Screen.height / 2f;
        TouchAt(TouchPhase.Began, x, y);

        for (int i = 1; i <= 10; i++)
        {
            Input.acceleration.y += a[0] / 320;
            TouchAt(TouchPhase.Moved, x, y + a[0] * i / 10);
        }

        TouchAt(TouchPhase.Ended, x, y + a[0]);
        Input.acceleration.y = 0;
        Frames(1);

        if (game.activeBall)
        {
            Console.WriteLine("ball velocity " + game.activeBall.GetComponent<Rigidbody>().velocity);

            foreach (float pin in a.Skip(1))
            {
                game.activePins.transform.FindChild("Pin" + pin).rotation = fallen;
            }

            if (reachesPit)
            {
                game.BallIn();
            }
        }

        Frames(reachesPit ? 2 : 8);
    }

    /// <summary>
    /// The banner, the shown buttons, the selected ball, where the player stands and the shown rows.
    /// </summary>
    void Show()
    {
        string buttons = string.Join(", ", new[] { game.newBallButton, game.continueButton }.Where(b => b.activeSelf).Select(b => b.name));
        bool muted = game.musicButton.transform.FindChild("Mute").gameObject.activeSelf;
        Console.WriteLine("banner: " + game.playerNumberAnimation.GetComponent<Text>().text.Replace("\n", " ") + " | buttons: " + buttons
            + " | ball: " + game.selectedBall.sprite.name + (muted ? " (music muted)" : string.Empty) + " | player at " + game.rootTransform.position);

        for (int p = 0; p < 3; p++)
        {
            Transform row = game.scoreBoard.FindChild("Player" + (p + 1));

            if (row.gameObject.activeSelf)
            {
                IEnumerable<string> frames = Enumerable.Range(0, 10).Select(f => Frame(p, f)).Where(f => f.Length > 0);
                Console.WriteLine(row.FindChild("Name").GetComponent<Text>().text + " | " + string.Join(" | ", frames));
            }
        }
    }

    /// <summary>
    /// One frame of a row: its marks, then its total in brackets once it is shown.
    /// </summary>
    public string Frame(int player, int shoot)
    {
        Transform frame = game.scoreBoard.FindChild("Player" + (player + 1)).FindChild("Shoot" + (shoot + 1));
        string[] texts = new[] { "Score", "Special", "Final", "Total" }.Select(t => frame.FindChild(t).GetComponent<Text>().text).ToArray();
        string marks = string.Join(" ", texts.Take(3).Where(t => t.Length > 0));
        return texts[3].Length == 0 ? marks : marks + " (" + texts[3] + ")";
    }
}
