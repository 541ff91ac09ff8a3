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

    [Fact]
    public void ConsoleButtonOpensTheDebugWindowWhoseButtonsClearAndHideIt()
    {
        Add<ConsoleGUI>();
        Click(15, 165);                 // "C" at the window's corner (0, 150)
        ConsoleGUI.DebugLog("hello");
        Frames(1);
        Assert.Equal(new[] { "Debug Console", "[button] Clear", "[button] Hide Console", "hello" }, EngineHost.GuiShown);
        Click(25, 195);                 // "Clear"
        Assert.DoesNotContain("hello", EngineHost.GuiShown);
        Click(100, 195);                // "Hide Console"
        Frames(1);
        Assert.Equal(new[] { "[button] C" }, EngineHost.GuiShown);
    }

    [Fact]
    public void ArenaBoundsToggleHidesTheArenaAtStartAndShowsItOnAClick()
    {
        ArenaVolume arena = Add<ArenaVolume>("arena");
        GameObject go = new GameObject("arenaBounds");
        go.AddComponent<MeshRenderer>();
        var toggle = go.AddComponent<ArenaVolumeToggle>();
        Frames(1);
        Assert.False(arena.gameObject.activeSelf);
        Assert.Equal(ButtonName.ARENABOUNDSTOGGLE, toggle.buttonName);
        toggle.OnButtonDown();
        Assert.True(arena.gameObject.activeSelf);
        Assert.Equal(Color.green, go.renderer.material.color);
        toggle.OnButtonDown();
        Assert.False(arena.gameObject.activeSelf);
        Assert.Equal(Color.red, go.renderer.material.color);
    }
}
