using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesRingThrowToStayStillTests : MinigameTest
{
    static Collider Tagged(string tag) => new GameObject(tag) { tag = tag }.AddComponent<BoxCollider>();

    [Fact]
    public void RingThrowScoresTenPerRingOnThePegAfterFiveThrows()
    {
        var ring = new GameObject("Ring");
        var game = SceneBuilder.Build<RingThrowMinigame>(setup: g => { g.ring = ring; g.ringRB = ring.AddComponent<Rigidbody>(); });
        ring.AddComponent<RingthrowRing>().RingThrowMinigame = game;
        var peg = Tagged("Score");
        Start(SceneBuilder.Build<RingthrowManager>());

        Engine.RunFor(3);
        for (int i = 0; i < 5; i++)
        {
            Gesture(game, new LowThrowRightGesture());
            Assert.False(game.ringRB.isKinematic);
            if (i % 2 == 0) ring.SendMessage("OnTriggerEnter", peg);
            // A second throw while the ring flies is ignored.
            Gesture(game, new LowThrowLeftGesture());
            Engine.RunFor(3);
            Assert.True(game.ringRB.isKinematic);
        }
        Assert.Equal(30, RunUntilPoints());
    }
}
