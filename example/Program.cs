using System;

/// <summary>
/// The start: does the host's part for the game's scripts (Unity is not on these machines).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine("start");
        return 0;
    }
}
