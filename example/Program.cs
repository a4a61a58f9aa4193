using System;

/// <summary>
/// Starts the game and plays it from commands typed one a line, printing the screen after each.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var player = new Player();
        Console.WriteLine(Player.Commands);
        Console.WriteLine(player.Screen());

        string line;
        while (!player.Quit && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            Console.WriteLine(player.Run(line));
        }
    }
}
