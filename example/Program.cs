using System;

// Starts the game: loads the scene and plays it from standard input, one command a line.
public static class Program
{
    public static void Main()
    {
        var terminal = new Terminal(Scene.Load(null));
        Console.Write(terminal.Start());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.Write(terminal.Execute(line));
        }
        // The end of input quits as the quit command does, so that a dive in progress is saved.
        terminal.Quit();
    }
}
