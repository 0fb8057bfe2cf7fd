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

    /// <summary>
    /// The card, in slot 0, fights a card whose target is not found, so that it alone attacks,
    /// until the other bar is empty.
    /// </summary>
    public static Play Won(string card)
    {
        Play play = new Play("show " + card, "show droidGirl", "wait 1", "touch " + card + " mechRobot", "wait 75");
        Assert.Equal(0, play.Bar(1));
        return play;
    }

    /// <summary>
    /// The card is found and lost again before its model appears; whether the model shows then.
    /// </summary>
    public static bool ShownAfterEarlyLoss(string card)
    {
        return new Play("show " + card, "hide " + card, "wait 1").game.cards[card].content.activeSelf;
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
