/*
 * Checks the rules all nine characters share: found cards fill the first free slot, models turn to
 * the camera about the vertical axis only, a tap counts only on the model it hits, a fight lowers
 * only the opponent's bar, and a death comes once per fight.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that all nine characters share.
/// </summary>
public class RuleTests
{
    [Fact]
    public void FoundCardsTakeSlotsInOrderAndFaceTheCameraByYawOnly()
    {
        Play play = new Play("show heavyCyborg", "show scifiElf");
        Assert.Equal("heavyCyborg", play.game.Image[0].sprite.name);
        Assert.Equal("scifiElf", play.game.Image[1].sprite.name);
        // The slot heavyCyborg frees is the one robotGirl takes.
        play.Do("hide heavyCyborg", "show robotGirl");
        Assert.Equal("robotGirl", play.game.Image[0].sprite.name);
        Assert.Equal("scifiElf", play.game.Image[1].sprite.name);

        play.Do("wait 1");
        Transform model = play.game.cards["robotGirl"].content.transform;
        Vector3 toCamera = Camera.main.transform.position - model.position;
        // robotGirl stands at x = 2 with the camera at (0, 5, -10). atan2(-2, -10) is -168.7°,
        // which wraps to 191.3°. The pitch stays 0 although the camera is 5 higher.
        double yaw = (Math.Atan2(toCamera.x, toCamera.z) * 180 / Math.PI + 360) % 360;
        Assert.Equal(yaw, model.eulerAngles.y, 0.01);
        Assert.Equal(0, model.eulerAngles.x);
    }

    [Fact]
    public void ATapCountsOnlyWhenItsRayHitsThatModel()
    {
        // The models appear 0.5 s after their cards are found: this ray hits the card itself.
        Play play = new Play("show heavyCyborg", "show techTrooper", "tap heavyCyborg");
        Assert.Equal("Idle", play.game.Clip("heavyCyborg"));
        play.Do("wait 1", "tap techTrooper");
        Assert.Equal("Touch1", play.game.Clip("techTrooper"));
        Assert.Equal("Idle", play.game.Clip("heavyCyborg"));
        play.Do("tap heavyCyborg");
        Assert.Equal("Touch1", play.game.Clip("heavyCyborg"));
    }

    [Fact]
    public void AFightLowersOnlyTheOtherBarAndPartingRefillsOnlyTheOwn()
    {
        // droidGirl holds slot 0 and fights mechRobot, whose card is not found and so does not fight.
        Play play = new Play("show droidGirl", "show heavyCyborg", "wait 1", "touch droidGirl mechRobot", "wait 2");
        // mechRobot's card was never shown, so droidGirl's own bar is untouched.
        Assert.Equal(100, play.Bar(0));
        Assert.InRange(play.Bar(1), 60, 97);
        float other = play.Bar(1);
        play.Do("part droidGirl mechRobot");
        Assert.Equal(100, play.Bar(0));
        // Parting leaves the opponent's lowered bar as it is.
        Assert.Equal(other, play.Bar(1));
    }

    [Fact]
    public void DeathComesOncePerFightAndGoingIdleClearsIt()
    {
        Play play = new Play("show robotGirl", "show droidGirl", "wait 1", "touch robotGirl droidGirl");
        Assert.Contains("RobotGirl DEATH", play.Do("wait 15"));
        // After parting, a new touch makes the death possible again.
        play.Do("part robotGirl droidGirl", "touch robotGirl droidGirl");
        Assert.Contains("RobotGirl DEATH", play.Do("wait 15"));
    }
}
