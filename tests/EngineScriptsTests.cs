using UnityEngine;
using Xunit;

/// <summary>Jobs 14 to 22: the scripts that need only the engine, run by the player loop.</summary>
public class EngineScriptsTests : EngineTest
{
    [Fact]
    public void AnimAndDeleteHidesAfterLifeSecondsAndIsReused()
    {
        var anim = Add<AnimAndDelete>();
        anim.LifeSeconds = 0.1f;
        Run(5);
        Assert.True(anim.gameObject.activeSelf);
        Run(1);
        Assert.False(anim.gameObject.activeSelf);
        anim.Reset(new Vector3(1, 2, 3));
        Assert.True(anim.gameObject.activeSelf);
        Assert.Equal(new Vector3(1, 2, 3), anim.transform.position);
        Run(5);
        Assert.True(anim.gameObject.activeSelf);
    }
}
