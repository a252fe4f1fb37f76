using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

// The host's part: builds a scene in code the way Unity's scene and asset files hold it, runs frames and prints what happened.
public static class Program
{
    public static int Main(string[] args)
    {
        string what = args.Length > 0 ? args[0] : "hole";
        if (what == "hole")
        {
            RunHole(args);
            return 0;
        }
        Console.Error.WriteLine("usage: example [hole]");
        return 1;
    }

    private static void RunHole(string[] args)
    {
        // A returning player: the tutorials were passed before (kept in PlayerPrefs).
        GameData.ShownAimTutorial = GameData.ShownRiskyTutorial = GameData.PassedCancelTutorial = true;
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
        // Turn to the cup: dragging right turns the view left, 179 degrees at the screen's edge.
        Vector3 toCup = hole.Cup.transform.position - hole.Ball.transform.position;
        float turn = Mathf.DeltaAngle(hole.Camera.transform.eulerAngles.y, Mathf.Atan2(toCup.x, toCup.z) * Mathf.Rad2Deg);
        float putt = args.Length > 3 ? float.Parse(args[3]) : 35f;
        Shoot(hole, "Putt", new Vector3(-turn / 179f * 0.5f * Screen.width, -putt, 0f));
    }

    // A shot as the player plays it: a press on the ball, a pull back and a release.
    private static void Shoot(HoleScene hole, string title, Vector3 pull)
    {
        GolfBall ball = hole.Ball;
        MasterAudio.PlayedSounds.Clear();
        int scoreBefore = GameScene.CurrentScore;
        bool holed = false;
        GameScene.OnHoleWon = (cup, secret) => holed = true;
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
    }
}
