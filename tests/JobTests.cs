/*
 * Walks each character through appearing, taps, a fight and its end, plus the one-card, replay and
 * focus rules. Each test starts from new Play objects built from Game command lines. It then
 * checks portraits, clips, sounds, Animator values, bars and the "(Clone)" effects, using the
 * names Game's Build gives them. The expected clip names, Animator values and effect indexes
 * follow from the sizes in Game's scripts table.
 */
using System.Linq;
using UnityEngine;
using Vuforia;
using Xunit;

/// <summary>
/// One test a job, through the example's scene and commands.
/// </summary>
public class JobTests
{
    [Fact]
    public void DroidGirlAppearsAnswersTapsFightsDiesAndLeaves()
    {
        Play play = new Play("show droidGirl");
        Assert.Equal("droidGirl", play.game.Image[0].sprite.name);
        Assert.True(play.game.info.activeSelf);
        // One appearance effect is made the moment the card is found, while the model itself is
        // still hidden.
        Assert.Equal(new[] { "droidGirl.appearanceEffect(Clone)" }, play.Effects("droidGirl"));
        Assert.False(play.game.cards["droidGirl"].content.activeSelf);
        Assert.Equal("droidGirl.startSound", play.game.Sound("droidGirl"));
        // 0.55 s is 33 frames, which is past the model's 0.5 s delay.
        play.Do("wait 0.55");
        Assert.True(play.game.cards["droidGirl"].content.activeSelf);

        // droidGirl's row (touch 3, fight 2) gives Animator states 0 to 5. Taps cycle 1, 2, 3 and
        // back to 1, the fight shows 4 and the death 5.
        int[] animate = new int[4];
        for (int tap = 0; tap < 4; tap++)
        {
            play.Do("tap droidGirl");
            animate[tap] = play.Animate("droidGirl");
            // Sorted, since the order in which the two copies are found is not fixed.
            Assert.Equal(new[] { "droidGirl.holdCastEffect0(Clone)", "droidGirl.holdCastEffect2(Clone)" }, play.Effects("droidGirl").OrderBy(e => e));
            // 2.1 s is 126 frames, which lets each tap finish before the next.
            play.Do("wait 2.1");
        }
        Assert.Equal(new[] { 1, 2, 3, 1 }, animate);

        // Two opponents in slot 1 drain droidGirl's bar twice as fast as she drains theirs.
        play.Do("show mechRobot", "show modularRobot", "wait 1", "touch droidGirl mechRobot", "touch modularRobot droidGirl");
        Assert.Equal(4, play.Animate("droidGirl"));
        for (int frame = 0; frame < 3; frame++)
        {
            float before = play.Bar(1);
            play.Do("wait 0.02");
            // 0.02 s is a single frame, so every frame takes between 0.03 and 0.3 off slot 1's
            // bar.
            Assert.InRange(before - play.Bar(1), 0.03f, 0.3f);
        }
        play.Until("Droid Girl DEATH", 8);
        Assert.Equal(0, play.Bar(0));
        Assert.Equal(5, play.Animate("droidGirl"));

        play.Do("part modularRobot droidGirl", "part droidGirl mechRobot");
        // Parting refills her own bar and returns her Animator to 0.
        Assert.Equal(100, play.Bar(0));
        Assert.Equal(0, play.Animate("droidGirl"));
        play.Do("hide droidGirl");
        // Hiding the card frees its slot's portrait.
        Assert.Null(play.game.Image[0].sprite);
        Assert.False(play.game.cards["droidGirl"].content.activeSelf);
        Assert.False(Play.ShownAfterEarlyLoss("droidGirl"));
    }

    [Fact]
    public void HeavyCyborgPlaysTapClipsAndHitsOncePerSlowFightClip()
    {
        Play play = new Play("show heavyCyborg", "show droidGirl", "wait 1");
        for (int n = 1; n <= 4; n++)
        {
            play.Do("tap heavyCyborg");
            // heavyCyborg's 5 touch clips are Idle plus Touch1 to Touch4, and its 4 tap sounds
            // line up with them.
            Assert.Equal("Touch" + n, play.game.Clip("heavyCyborg"));
            Assert.Equal("heavyCyborg.animationSound" + (n - 1), play.game.Sound("heavyCyborg"));
        }
        play.Do("wait 1.5");
        Assert.Null(play.game.Sound("heavyCyborg"));
        play.Do("wait 1.1");
        Assert.Equal("heavyCyborg.animationSound3", play.game.Sound("heavyCyborg"));
        play.Do("tap heavyCyborg");
        // The tap after Touch4 wraps around to Touch1.
        Assert.Equal("Touch1", play.game.Clip("heavyCyborg"));

        play.Do("touch heavyCyborg droidGirl");
        Assert.Equal("Fight1", play.game.Clip("heavyCyborg"));
        // At speed 0.75, a 1 s fight clip lasts about 1.33 s. After 1.25 s the first hit is still
        // the only one; by 1.45 s Fight2 has begun and has hit a second time.
        Assert.Equal(0.75f, play.game.cards["heavyCyborg"].content.GetComponent<Animation>()["Fight1"].speed);
        Assert.Equal(new[] { "heavyCyborg.holdCastEffect0(Clone)" }, play.Effects("heavyCyborg.hold"));
        float firstHit = 100 - play.Bar(1);
        // Each hit takes a whole number from 1 to 4.
        Assert.Contains(firstHit, new[] { 1f, 2f, 3f, 4f });
        play.Do("wait 1.25");
        Assert.Equal(100 - firstHit, play.Bar(1));
        play.Do("wait 0.2");
        Assert.Equal("Fight2", play.game.Clip("heavyCyborg"));
        Assert.Equal(new[] { "heavyCyborg.holdCastEffect1(Clone)" }, play.Effects("heavyCyborg.hold"));
        Assert.InRange(100 - firstHit - play.Bar(1), 1, 4);

        play.Until("Heavy Cyborg DEATH", 12);
        Assert.Equal("Death", play.game.Clip("heavyCyborg"));
        // Death comes only once; after 3 s the 1.5 s Death clip has ended and no clip plays.
        Assert.DoesNotContain("Heavy Cyborg DEATH", play.Do("wait 3"));
        Assert.Null(play.game.Clip("heavyCyborg"));
        // Once the other bar is empty, the winner attacks no more: its last cast sound ends.
        Assert.Null(Play.Won("heavyCyborg").game.Sound("heavyCyborg"));
        Assert.False(Play.ShownAfterEarlyLoss("heavyCyborg"));
    }

    [Fact]
    public void MechRobotFlashesBothHandsOnTapsFightsWithTwoEffectsAndDies()
    {
        Play play = new Play("show mechRobot", "show droidGirl", "show modularRobot", "wait 1");
        for (int n = 1; n <= 6; n++)
        {
            play.Do("tap mechRobot");
            // mechRobot has touch values 1 to 5, so the sixth tap wraps to 1. Its fight state is 6
            // and its death state 7.
            Assert.Equal(n == 6 ? 1 : n, play.Animate("mechRobot"));
            Assert.Equal(new[] { "mechRobot.holdCastEffect2(Clone)", "mechRobot.holdCastEffect2(Clone)" }, play.Effects("mechRobot"));
            play.Do("wait 0.1");
            // Both tap effects are gone within 0.1 s, or 6 frames.
            Assert.Empty(play.Effects("mechRobot"));
        }

        // Effects that a loss mid-fight took away are made anew in the next fight.
        play.Do("touch mechRobot droidGirl", "hide mechRobot", "show mechRobot", "wait 1", "part mechRobot droidGirl");
        play.Do("touch mechRobot droidGirl", "touch modularRobot mechRobot");
        Assert.Equal(6, play.Animate("mechRobot"));
        Assert.Equal(new[] { "mechRobot.holdCastEffect0(Clone)", "mechRobot.holdCastEffect1(Clone)" }, play.Effects("mechRobot.hold").OrderBy(e => e));
        play.Until("MECHANICAL ROBOT DEATH", 8);
        Assert.Equal(7, play.Animate("mechRobot"));
        Assert.Empty(play.Effects("mechRobot.hold"));

        // A tap on the frame the fight ends, both fight effects still there, counts and throws nothing.
        Play tapped = new Play("show mechRobot", "show droidGirl", "wait 1", "touch mechRobot droidGirl", "hide droidGirl");
        // The answer lines are searched for any exception text.
        Assert.DoesNotContain(tapped.Do("tap mechRobot"), line => line.Contains("Exception"));
        Assert.Equal(1, tapped.Animate("mechRobot"));
        Assert.False(Play.ShownAfterEarlyLoss("mechRobot"));
    }

    [Fact]
    public void MechaRobotShowsChangeEffectsAndFightsFast()
    {
        Play play = new Play("show mechaRobot", "show heavyCyborg", "wait 1");
        // changeEffect4 is the one shown after the model appears; taps cycle 0 to 3, so the fifth
        // tap gives 0 again.
        Assert.Equal(new[] { "mechaRobot.changeEffect4(Clone)" }, play.Effects("mechaRobot"));
        for (int n = 1; n <= 5; n++)
        {
            play.Do("tap mechaRobot");
            Assert.Equal(new[] { "mechaRobot.changeEffect" + (n - 1) % 4 + "(Clone)" }, play.Effects("mechaRobot"));
        }

        play.Do("touch mechaRobot heavyCyborg");
        Assert.Equal("Fight1", play.game.Clip("mechaRobot"));
        // At speed 1.25, a 1 s clip lasts 0.8 s.
        Assert.Equal(1.25f, play.game.cards["mechaRobot"].content.GetComponent<Animation>()["Fight1"].speed);
        // The change effect is absent during the fight and returns after parting.
        Assert.Empty(play.Effects("mechaRobot.change"));
        play.Do("part mechaRobot heavyCyborg");
        Assert.Equal(new[] { "mechaRobot.changeEffect4(Clone)" }, play.Effects("mechaRobot.change"));
        // Once the other bar is empty, the winner attacks no more: its last cast sound ends.
        Assert.Null(Play.Won("mechaRobot").game.Sound("mechaRobot"));
        Assert.False(Play.ShownAfterEarlyLoss("mechaRobot"));
    }

    [Fact]
    public void ModularRobotHoldsEffectsShootsAtTheCameraFightsAndDies()
    {
        Play play = new Play("show modularRobot", "show droidGirl", "show mechRobot", "wait 1", "tap modularRobot");
        Assert.Equal(1, play.Animate("modularRobot"));
        Assert.Equal(new[] { "modularRobot.holdCastEffect0(Clone)" }, play.Effects("modularRobot"));
        play.Do("wait 0.8", "tap modularRobot");
        Assert.Equal(new[] { "modularRobot.holdCastEffect2(Clone)" }, play.Effects("modularRobot"));
        // The shot waits 0.5 s at the hand, then flies, logging its distance to the camera.
        float[] distances = play.Do("wait 1").Select(line => float.TryParse(line, out float d) ? d : -1).Where(d => d >= 0).ToArray();
        // The model stands at the origin and the camera at (0, 5, -10). A hand about one unit up
        // is roughly 10.8 away, so the first distance exceeds 10. A last distance under 0.1 means
        // the shot reached the camera.
        Assert.True(distances.Length > 2 && distances.First() > 10 && distances.Last() < 0.1f);
        Assert.Equal(new[] { "modularRobot.holdCastEffect3(Clone)" }, play.Effects("modularRobot"));
        play.Do("tap modularRobot");
        Assert.Equal(new[] { "modularRobot.holdCastEffect1(Clone)" }, play.Effects("modularRobot.holdCastEffect1"));

        play.Do("touch modularRobot droidGirl", "touch mechRobot modularRobot");
        // modularRobot's states run from 0 to 6: touch 1 to 4, fight 5 and death 6.
        Assert.Equal(5, play.Animate("modularRobot"));
        play.Until("Modular DEATH", 8);
        Assert.Equal(6, play.Animate("modularRobot"));
        Assert.False(Play.ShownAfterEarlyLoss("modularRobot"));
    }

    [Fact]
    public void RobotGirlSwapsMaterialAndPulsesOnTap()
    {
        Play play = new Play("show robotGirl", "wait 1", "tap robotGirl");
        Transform model = play.game.cards["robotGirl"].content.transform;
        Renderer renderer = play.game.cards["robotGirl"].content.GetComponent<Renderer>();
        Assert.Equal("robotGirl.material0", renderer.material.name);
        float largest = 0;
        for (int frame = 0; frame < 60; frame++)
        {
            play.Do("wait 0.02");
            largest = System.Math.Max(largest, model.localScale.x);
        }
        // Sixty single frames, 1.2 s in all, see the pulse grow past 3 and then settle back to 1.
        Assert.True(largest > 3);
        Assert.Equal(1, model.localScale.x);
        for (int tap = 1; tap <= 9; tap++)
        {
            play.Do("tap robotGirl");
            // The first tap gave material0, so tap n afterwards shows n mod 9; the ninth wraps
            // back to material0.
            Assert.Equal("robotGirl.material" + tap % 9, renderer.material.name);
        }
        // Once the other bar is empty, the winner attacks no more: its last cast sound ends.
        Assert.Null(Play.Won("robotGirl").game.Sound("robotGirl"));
    }

    [Fact]
    public void ScifiElfBuffsOnTapCastsWhileFightingAndClearsOnLoss()
    {
        Play play = new Play("show scifiElf", "show droidGirl", "wait 1", "tap scifiElf");
        Assert.Equal(new[] { "scifiElf.touchBuff(Clone)" }, play.Effects("scifiElf"));
        play.Do("wait 1");
        Assert.Empty(play.Effects("scifiElf"));

        play.Do("touch scifiElf droidGirl", "wait 1.1");
        // scifiElf's fight clips are Fight1 and Fight2 at 1 s each, so after 1.1 s the second one
        // plays.
        Assert.Equal("Fight2", play.game.Clip("scifiElf"));
        Assert.Equal(new[] { "scifiElf.holdCastEffect0(Clone)", "scifiElf.holdCastEffect1(Clone)" }, play.Effects("scifiElf.hold").OrderBy(e => e));
        play.Do("hide scifiElf", "wait 0.1");
        Assert.Empty(play.Effects("scifiElf"));
        // Once the other bar is empty, the winner attacks no more: its last cast sound ends.
        Assert.Null(Play.Won("scifiElf").game.Sound("scifiElf"));
    }

    [Fact]
    public void TechTrooperChainsTouchClipsWithNovaAndCastsPerFightClip()
    {
        Play play = new Play("show techTrooper", "show droidGirl", "wait 1", "tap techTrooper");
        Assert.Equal("Touch1", play.game.Clip("techTrooper"));
        // At speed 1.5, Touch1 lasts about 0.67 s, so at 0.75 s Touch2 is already playing.
        Assert.Equal(1.5f, play.game.cards["techTrooper"].content.GetComponent<Animation>()["Touch1"].speed);
        Assert.Equal(new[] { "techTrooper.UltimateNova(Clone)" }, play.Effects("techTrooper"));
        play.Do("wait 0.75");
        Assert.Equal("Touch2", play.game.Clip("techTrooper"));
        play.Do("wait 0.3");
        Assert.Empty(play.Effects("techTrooper"));

        play.Do("touch techTrooper droidGirl");
        for (int clip = 1; clip <= 3; clip++)
        {
            Assert.Equal("Fight" + clip, play.game.Clip("techTrooper"));
            Assert.Equal(new[] { "techTrooper.holdCastEffect" + (clip - 1) + "(Clone)" }, play.Effects("techTrooper.hold"));
            // Each 1.02 s, or 61 frames, moves to the next of the 1 s fight clips, each with its
            // own hand effect.
            play.Do("wait 1.02");
        }
        // Once the other bar is empty, the winner attacks no more: its last cast sound ends.
        Assert.Null(Play.Won("techTrooper").game.Sound("techTrooper"));
        Assert.False(Play.ShownAfterEarlyLoss("techTrooper"));
    }

    [Fact]
    public void TitanRobotCyclesChangeEffectsAndStartsNoFightOnAnEmptyBar()
    {
        Play play = new Play("show heavyCyborg", "show droidGirl", "wait 1", "touch heavyCyborg droidGirl");
        play.Until("Heavy Cyborg DEATH", 12);
        play.Do("hide heavyCyborg", "show titanRobot", "wait 1");
        // titanRobot takes slot 0, whose bar heavyCyborg's death left at 0.
        Assert.Equal(0, play.Bar(0));
        Assert.Equal(new[] { "titanRobot.changeEffect4(Clone)" }, play.Effects("titanRobot"));
        for (int n = 1; n <= 4; n++)
        {
            // titanRobot's 4 touch clips give Touch1 to Touch3 in a cycle, and each one is logged.
            Assert.Contains("Touch: Touch" + ((n - 1) % 3 + 1), play.Do("tap titanRobot"));
            Assert.Equal(new[] { "titanRobot.changeEffect" + (n - 1) % 3 + "(Clone)" }, play.Effects("titanRobot"));
        }

        play.Do("touch titanRobot droidGirl", "wait 0.5");
        Assert.DoesNotContain("Fight", play.game.Clip("titanRobot") ?? "");
        // With its own bar empty, no fight begins and the bars stay hidden.
        Assert.False(play.game.ImageSlider[0].activeSelf);
        // Once the other bar is empty, the winner attacks no more: its last cast sound ends.
        Assert.Null(Play.Won("titanRobot").game.Sound("titanRobot"));
    }

    [Fact]
    public void WithOneCardLeftTheFighterGoesIdle()
    {
        Play play = new Play("show droidGirl", "show titanRobot", "wait 1", "touch droidGirl titanRobot", "wait 1");
        // Both found cards are counted, and the fight has begun to lower the other bar.
        Assert.Equal(2, play.game.trackerNumberCheck.numImageTargets);
        Assert.True(play.game.ImageSlider[0].activeSelf);
        Assert.True(play.Bar(1) < 100);
        Assert.Equal(4, play.Animate("droidGirl"));

        play.Do("hide titanRobot", "wait 0.1");
        Assert.Equal(1, play.game.trackerNumberCheck.numImageTargets);
        Assert.False(play.game.ImageSlider[0].activeSelf);
        // Once only one card is left, the bars hide and droidGirl's Animator returns to idle, 0.
        Assert.Equal(0, play.Animate("droidGirl"));
    }

    [Fact]
    public void ReplayShowsOnAnEmptyBarAndRevivesBothRobots()
    {
        Play play = new Play("show modularRobot", "show titanRobot", "wait 1", "touch modularRobot titanRobot");
        // Before any bar is empty, replay only returns its refusal.
        Assert.Equal(new[] { "the replay button is not shown" }, play.Do("replay"));
        play.Until("Mecha Robot DEATH", 12);
        play.Do("wait 0.1");
        Assert.True(play.game.replay.activeSelf);

        play.Do("replay");
        Assert.False(play.game.replay.activeSelf);
        // Replay refills both bars and starts the fight again, so one bar may already have dropped
        // a little.
        Assert.True(play.Bar(0) >= 96 && play.Bar(1) > 99);
        Assert.StartsWith("Fight", play.game.Clip("titanRobot"));
    }

    [Fact]
    public void FocusIsContinuousAtStartMacroAfterFiveSecondsAndOnButtons()
    {
        // 4.9 s is 294 frames, still short of the switch at 5 s.
        Play play = new Play("wait 4.9");
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.CurrentFocusMode);
        play.Do("wait 0.2");
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_MACRO, CameraDevice.Instance.CurrentFocusMode);
        play.Do("auto");
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.CurrentFocusMode);
        // Pausing leaves macro in place; resuming sets continuous autofocus again.
        play.Do("macro", "pause");
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_MACRO, CameraDevice.Instance.CurrentFocusMode);
        play.Do("resume");
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.CurrentFocusMode);
    }
}
