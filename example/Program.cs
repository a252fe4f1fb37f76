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
        HoleScene hole = HoleScene.Load();
        Rect bounds = hole.Terrain.GetBounds();
        Console.WriteLine("Terrain {0}x{1} seed {2}: bounds {3}", hole.Width, hole.Height, hole.Seed, bounds);
        foreach (MeshFilter filter in hole.Terrain.GetComponentsInChildren<MeshFilter>())
        {
            Console.WriteLine("  {0}: {1} vertices", filter.sharedMesh.name, filter.sharedMesh.vertices.Length);
        }
        Console.WriteLine("Ball on the tee at {0}, block {1}", hole.Ball.transform.position, hole.Ball.CurrentBlock != null ? hole.Ball.CurrentBlock.name : "none");

        float vx = args.Length > 1 ? float.Parse(args[1]) : 5f;
        float vy = args.Length > 2 ? float.Parse(args[2]) : 4f;
        Shoot(hole, "Into the pond", new Vector3(vx, vy, 0f), 0.8f);
        float gx = args.Length > 3 ? float.Parse(args[3]) : 7f;
        float gy = args.Length > 4 ? float.Parse(args[4]) : 5f;
        Shoot(hole, "Onto the green", new Vector3(gx, gy, 0f), 0.9f);
        Vector3 toCup = hole.Cup.transform.position - hole.Ball.transform.position;
        toCup.y = 0f;
        Shoot(hole, "Putt", toCup.normalized * (toCup.magnitude * 2.5f + 0.4f), 0.5f, true);
    }

    private static void Shoot(HoleScene hole, string title, Vector3 velocity, float strength, bool putt = false)
    {
        GolfBall ball = hole.Ball;
        MasterAudio.PlayedSounds.Clear();
        int scoreBefore = GameScene.CurrentScore;
        bool holed = false;
        GameScene.OnHoleWon = (cup, secret) => holed = true;
        Console.WriteLine("{0}: launch {1} from {2}", title, velocity, ball.transform.position);
        ball.Launch(velocity, strength, putt, false, false);
        GameScene.SetCurrentScore(GameScene.CurrentScore + 1);
        Engine.Step(Project.FrameTime);
        Project.RunUntil(() => holed || ball.CanAim(), 20f);
        Console.WriteLine("  rests at {0} on {1}; in hole: {2}; score {3} -> {4}", ball.transform.position,
            ball.CurrentBlock != null ? ball.CurrentBlock.name : "none", holed, scoreBefore, GameScene.CurrentScore);
        Console.WriteLine("  sounds: {0}", string.Join(", ", MasterAudio.PlayedSounds.Distinct()));
    }
}
