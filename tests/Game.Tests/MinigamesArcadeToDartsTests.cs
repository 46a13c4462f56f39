using System;
using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesArcadeToDartsTests : MinigameTest
{
    /// <summary>A prefab as the scene's fields hold it: an asset with <typeparamref name="T"/>, copied live by Instantiate.</summary>
    static GameObject Prefab<T>(string name, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        setup?.Invoke(component);
        Resources.Register("Tests/" + name, go);
        return go;
    }

    /// <summary>A collider tagged as the scene tags the thing a message names.</summary>
    static T Tagged<T>(string tag, string name = null) where T : Component
    {
        var go = new GameObject(name ?? tag) { tag = tag };
        return go.AddComponent<T>();
    }

    [Fact]
    public void ArcadeScoresSevenPerObstacleClearedAndEndsOnTheThirdHit()
    {
        var game = SceneBuilder.Build<ArcadeMinigame>(setup: g => { g.obstacle = Prefab<MoveLeft>("Obstacle"); g.gameTime = 60; });
        Start(SceneBuilder.Build<ArcadeManager>());

        // The first obstacle comes after the 1 s lead-in and passes the line 3 s later.
        Engine.RunFor(4.5f);
        Assert.Equal(7, game.points);
        Gesture(game, new JumpGesture());
        Gesture(game, new JumpGesture());
        Assert.Equal(5f, game.playerRB.velocity.y);

        var player = Tagged<Collider2D>("Player");
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<MoveLeft>()));
            UnityEngine.Object.FindObjectOfType<MoveLeft>().SendMessage("OnTriggerEnter2D", player);
            Engine.Step();
        }
        Assert.Equal(7, RunUntilPoints());
        Assert.True(Time.time < 30);
    }

    [Fact]
    public void BaseballSwingsOnAThrowDrivesTheBallByTheBarAndReportsItsStarsWhenTimeRunsOut()
    {
        var game = SceneBuilder.Build<BaseballMinigame>(setup: g => SceneBuilder.Set(g, "gametime", 20));
        Start(SceneBuilder.Build<BaseballManager>());

        Engine.RunFor(1.5f);
        Gesture(game, new LowThrowRightGesture());
        Assert.True(game.animator.GetBool("Trigger"));
        // The swung bat meets the ball: its impulse is 20 times the bar's fill; on the ground it is put back.
        var check = game.collisioncheck;
        float fill = check.fillBar.fillAmount;
        check.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("Bat"));
        Assert.Equal(game.ball.transform.forward * 20 * fill, game.rb.velocity);
        check.SendMessage("OnCollisionEnter", new Collision(Tagged<BoxCollider>("Ground")));
        Engine.RunFor(2.1f);
        Assert.Equal(Vector3.zero, game.rb.velocity);
        Assert.True(game.cooldown);

        // Nothing in the game raises its stars, so it reports none.
        Assert.Equal(0, RunUntilPoints());
        Assert.True(Time.time >= 21);
    }
}
