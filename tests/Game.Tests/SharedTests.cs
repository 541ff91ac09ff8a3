/*
 * Loads the main menu scene and checks that StaticShit has awakened and set its loading indicator
 * and floater goal material.
 */
using UnityEngine;
using Xunit;

public class SharedTests : GameTest
{
    [Fact]
    public void StaticShitLoadsTheSharedResourcesOnAwake()
    {
        EngineHost.LoadScene("Main Menu");
        Assert.True(StaticShit.hasAwakened);
        Assert.NotNull(StaticShit.loadingIndicator);
        Assert.NotNull(StaticShit.floaterGoalMaterial);
    }
}
