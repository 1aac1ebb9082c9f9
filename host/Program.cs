// The start of the program: the Unity player's part. It loads the first scene, then runs the frame loop until
// Application.Quit. The game server's address is the setting ELVIVIA_SERVER (host:port, this machine by default).
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        FirstScene.Load();
        EngineLoop.Run();
        Debug.Log("Application.Quit: the player stops.");
    }
}
