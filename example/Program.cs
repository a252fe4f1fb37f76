using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part: builds a scene in code the way Unity's scene and asset files hold it, runs frames and prints what happened.
public static class Program
{
    public static int Main(string[] args)
    {
        string what = args.Length > 0 ? args[0] : "hole";
        GameData.Language = "en"; // the player's choice, kept in PlayerPrefs
        // A returning player: the tutorials were passed before (kept in PlayerPrefs).
        GameData.ShownAimTutorial = GameData.ShownRiskyTutorial = GameData.PassedCancelTutorial = true;
        SceneManager.SceneLoadRequested = Project.LoadScene;
        if (what == "hole")
        {
            RunHole(args);
            return 0;
        }
        if (what == "menu")
        {
            RunMenu();
            return 0;
        }
        Console.Error.WriteLine("usage: example [hole|menu]");
        return 1;
    }

    private static void RunHole(string[] args)
    {
        HoleScene hole = HoleScene.Load();
        Rect bounds = hole.Terrain.GetBounds();
        Console.WriteLine("Terrain {0}x{1} seed {2}: bounds {3}", hole.Width, hole.Height, hole.Seed, bounds);
        foreach (MeshFilter filter in hole.Terrain.GetComponentsInChildren<MeshFilter>())
        {
            Console.WriteLine("  {0}: {1} vertices", filter.sharedMesh.name, filter.sharedMesh.vertices.Length);
        }
        Console.WriteLine("Ball on the tee at {0}, block {1}", hole.Ball.transform.position, hole.Ball.CurrentBlock != null ? hole.Ball.CurrentBlock.name : "none");

        float pond = args.Length > 1 ? float.Parse(args[1]) : 70f;
        Shoot(hole, "Into the pond", new Vector3(0f, -pond, 0f));
        float green = args.Length > 2 ? float.Parse(args[2]) : 100f;
        Shoot(hole, "Onto the green", new Vector3(0f, -green, 0f));
        Putt(hole, args.Length > 3 ? float.Parse(args[3]) : 35f);
        Engine.Run(2f); // the win screen slides in
        InGameView view = hole.View;
        Console.WriteLine("In-game screen: '{0}', '{1}', score {2}; win screen: '{3}' '{4}' '{5}'", view.TitleText.text, view.ParText.text,
            view.ScoreText.text, view.WinUIHeaderText.text, view.ScoreHeaderText.text, view.ScoreDiffText.text);
        Engine.Run(3f); // the stars fill in
        view.FreePlayNextButton.onClick.Invoke();
        Engine.Run(1f);
        Console.WriteLine("  {0} star(s), new best: {1}; Next loads '{2}'", Array.FindAll(view.Stars, s => s.sprite == view.CompleteStarSource).Length,
            view.NewBestBlock.activeSelf, SceneManager.RequestedScene);
    }

    // Turned to the cup (dragging right turns the view left, 179 degrees at the screen's edge) and putted.
    private static void Putt(HoleScene hole, float pull)
    {
        Vector3 toCup = hole.Cup.transform.position - hole.Ball.transform.position;
        float turn = Mathf.DeltaAngle(hole.Camera.transform.eulerAngles.y, Mathf.Atan2(toCup.x, toCup.z) * Mathf.Rad2Deg);
        Shoot(hole, "Putt", new Vector3(-turn / 179f * 0.5f * Screen.width, -pull, 0f));
    }

    // The course map of a returning player who has made every hole of Meadow on par: the course labels, then a tap
    // on the map opens Meadow's panel, and its Championship button loads the first hole, which is played; its Next
    // button loads the second.
    private static void RunMenu()
    {
        MenuScene menu = MenuScene.Load();
        foreach (CourseData course in menu.Data.Courses)
        {
            foreach (HoleData hole in course.Holes)
            {
                hole.BestScore = course.name == "Meadow" ? hole.Par : 0;
            }
        }
        PlayerData.Save();
        menu = MenuScene.Load();
        Engine.Run(1f);
        Console.WriteLine("Course map, {0} stars:", menu.View.StarsText.text);
        foreach (CourseUI3D label in UnityEngine.Object.FindObjectsOfType<CourseUI3D>())
        {
            Console.WriteLine("  '{0}' '{1}' at {2}", label.NameText.text, label.LocationText.text, label.RectTransform.anchoredPosition);
        }
        Input.SetMouseButton(0, true);
        Engine.Step(Project.FrameTime);
        Input.SetMouseButton(0, false);
        Engine.Run(1f);
        MapSelectorView view = menu.View;
        Console.WriteLine("{0}: par {1} over {2} holes, free play stars {3}, championship '{4}' {5}, timed '{6}' {7} {8} {9} {10}",
            MenuCamera.Instance.CurrentSelector.Course.name, view.ChampionshipParText.text, view.CourseInfoNumHolesText.text,
            view.FreePlayStarsText.text, view.ChampionshipScoreText.text, view.ChampionshipStarsText.text, view.BestTimeText.text,
            view.TargetTimeGoldText.text, view.TargetTimeSilverText.text, view.TargetTimeBronzeText.text, view.TimedModeStarsText.text);
        MenuScene.Press(view.ChampionshipButton);
        Engine.Run(1f);
        Console.WriteLine("Championship pressed: loads {0}", SceneManager.RequestedScene);
        HoleScene first = Project.Hole;
        PrintHoleStart(first);
        Shoot(first, "Onto the green", new Vector3(0f, -100f, 0f));
        Putt(first, 75f);
        Engine.Run(3f); // the win screen slides in
        ParBoard board = first.View.ChampionshipParBoard;
        Console.WriteLine("  par board: pars {0}, strokes {1}; '{2}' '{3}'", string.Join(" ", board.ParTexts.Select(t => t.text)).Trim(),
            string.Join(" ", board.ScoreTexts.Select(t => t.text)).Trim(), first.View.ScoreHeaderText.text, first.View.ScoreDiffText.text);
        first.View.ChampionshipNextButton.onClick.Invoke();
        Engine.Run(1f);
        Console.WriteLine("Next pressed: loads {0}", SceneManager.RequestedScene);
        PrintHoleStart(Project.Hole);
    }

    private static void PrintHoleStart(HoleScene hole)
    {
        Console.WriteLine("Hole scene {0}: '{1}', '{2}', hole index {3}, strokes {4}, championship mode {5}", SceneManager.GetActiveScene().name,
            hole.View.TitleText.text, hole.View.ParText.text, GameScene.HoleIndex, GameScene.CurrentScore, GameScene.Instance.InChampionshipMode);
    }

    // A shot as the player plays it: a press on the ball, a pull back and a release.
    private static void Shoot(HoleScene hole, string title, Vector3 pull)
    {
        GolfBall ball = hole.Ball;
        MasterAudio.PlayedSounds.Clear();
        int scoreBefore = GameScene.CurrentScore;
        bool holed = false;
        Action<GolfHole, HoleData> onHoleWon = (cup, secret) => holed = true;
        GameScene.OnHoleWon += onHoleWon;
        Console.WriteLine("{0}: press on the ball at {1}, drag {2}", title, Player.BallOnScreen(hole), pull);
        Player.Press(Player.BallOnScreen(hole));
        Player.Drag(pull, 0.5f);
        LineRenderer line = hole.Camera.PredictionArc;
        Console.WriteLine("  aiming at {0:F1} degrees: prediction line of {1} points to {2}", hole.Camera.transform.eulerAngles.y,
            line.positionCount, line.GetPosition(line.positionCount - 1));
        Player.Release();
        Console.WriteLine("  launched at {0} from {1}", ball.GetComponent<Rigidbody>().velocity, ball.transform.position);
        Project.RunUntil(() => holed || ball.CanAim(), 20f);
        Engine.Run(1f); // the camera settles on the ball
        Console.WriteLine("  rests at {0} on {1}; in hole: {2}; score {3} -> {4}", ball.transform.position,
            ball.CurrentBlock != null ? ball.CurrentBlock.name : "none", holed, scoreBefore, GameScene.CurrentScore);
        Console.WriteLine("  sounds: {0}", string.Join(", ", MasterAudio.PlayedSounds.Distinct()));
        GameScene.OnHoleWon -= onHoleWon;
    }
}
