using System;

/// <summary>
/// Reads commands from standard input, one a line, and prints what each shows.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Game game = new Game();
        Console.WriteLine("cards: " + string.Join(", ", game.cards.Keys));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string output = game.Run(line);
            if (output.Length > 0)
            {
                Console.WriteLine(output);
            }
        }
    }
}
