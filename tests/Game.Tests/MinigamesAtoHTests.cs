/*
 * Plays one apple round with three colours and a 60-second clock, checking that only the hand
 * raised on the apple's side scores and that the total arrives after the clock has run out.
 */
using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesAtoHTests : MinigameTest
{
    [Fact]
    public void AppleCountsTheApplesCaughtByTheHandOnTheirSideWhenTimeRunsOut()
    {
        SceneBuilder.ArrayLength = 7;
        var game = SceneBuilder.Build<AppleMinigame>(setup: g =>
        {
            g.colors = new[] { Color.red, Color.green, Color.yellow };
            SceneBuilder.Set(g, "gametime", 60f);
        });
        // ArrayLength goes back to 3 before the manager is built, so the 7 applies only to the
        // game's build.
        SceneBuilder.ArrayLength = 3;
        Start(SceneBuilder.Build<AppleMinigameManager>());

        Engine.RunFor(4.5f);
        // The hand on the other side catches nothing; the one on the apple's side catches it.
        Gesture(game, game.isleft ? (GenericGesture)new RaiseRightHandGesture() : new RaiseLeftHandGesture());
        Assert.Equal(0, game.scoretextint);
        Gesture(game, game.isleft ? (GenericGesture)new RaiseLeftHandGesture() : new RaiseRightHandGesture());
        Assert.Equal(1, game.scoretextint);

        Assert.Equal(1, RunUntilPoints());
        Assert.True(Time.time >= 60);
    }
}
