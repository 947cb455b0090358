/*
 * The start of the game: registers the scenes, prefabs and assets, then runs the player.
 */
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Layout.Register();
        Player.Run();
    }
}
