using Mibelia;
using UnityEngine;
using Xunit;

public class MinigamesIceTruckToQuizTests : MinigameTest
{
    /// <summary>A collider on a new object with <paramref name="tag"/>, under <paramref name="parent"/> if given.</summary>
    static T Tagged<T>(string tag, Transform parent = null) where T : Component
    {
        var go = new GameObject(tag);
        go.tag = tag;
        if (parent) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void IceTruckAddsStartGemAndTrailerStarsAndTakesThreeForARock()
    {
        var truck = SceneBuilder.Build<IceTruck>();
        truck.trailerRb.gameObject.AddComponent<ConfigurableJoint>();
        Start(SceneBuilder.Build<IceTruckManager>());

        // Raising an arm starts the engine with 15 stars; a second raise gives nothing.
        Gesture(truck, new ArmRaiseLeftGesture());
        Gesture(truck, new ArmRaiseRightGesture());
        truck.SendMessage("OnTriggerEnter", Tagged<SphereCollider>("Gem", new GameObject("Gem").transform));
        var rock = Tagged<BoxCollider>("Rock", new GameObject("RocksLeft").transform);
        truck.SendMessage("OnCollisionEnter", new Collision(rock, new ContactPoint(Vector3.zero, rock)));
        Assert.Equal("17", truck.starsText.text);
        truck.SendMessage("OnTriggerEnter", Tagged<BoxCollider>("Warning"));

        // Reaching the end with the trailer still coupled adds 20.
        Assert.Equal(15 + 5 - 3 + 20, RunUntilPoints());
    }
}
