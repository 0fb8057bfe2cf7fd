using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in holds one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the example's own scene with typed commands, as a user would, and reads what the screen
/// shows.
/// </summary>
public class Play
{
    public readonly Game game = new Game();

    public Play(params string[] commands)
    {
        Do(commands);
    }

    /// <summary>
    /// Runs the commands; returns the lines they printed.
    /// </summary>
    public string[] Do(params string[] commands)
    {
        return commands.SelectMany(command => game.Run(command).Split('\n')).ToArray();
    }

    /// <summary>
    /// Runs frame after frame until the text is logged, within the given seconds.
    /// </summary>
    public void Until(string text, double seconds)
    {
        for (int frame = 0; frame < seconds * Engine.FrameRate; frame++)
        {
            if (Do("wait 0.02").Contains(text))
            {
                return;
            }
        }
        Assert.Fail(text + " was not logged within " + seconds + " s");
    }

    public int Animate(string card)
    {
        return game.cards[card].content.GetComponent<Animator>().GetInteger("animate");
    }

    public List<string> Effects(string prefix)
    {
        return game.Effects().Where(effect => effect.StartsWith(prefix)).ToList();
    }

    public float Bar(int slot)
    {
        return game.healthSlider[slot].value;
    }
}
