/*
 * Checks the audio container through headless scene loads: mute comes back from the "Muted" pref
 * and is written on quit, a fade-in steps up once per real-time delay even with game time stopped,
 * and the container outlives the move into the game level.
 */
using UnityEngine;
using Xunit;

public class AudioTests : GameTest
{
    [Fact]
    public void MuteComesBackFromThePrefAndIsSavedOnQuit()
    {
        // Set before the load, so Muted being true afterwards shows the container read the pref.
        PlayerPrefs.SetInt("Muted", 1);
        EngineHost.LoadScene("Main Menu");
        Assert.True(AudioContainer.Muted);
        Assert.Equal(0f, AudioListener.volume);
        AudioContainer.ToggleMute();
        Assert.Equal(1f, AudioListener.volume);
        EngineHost.Quit();
        Assert.Equal(0, PlayerPrefs.GetInt("Muted"));
    }

    [Fact]
    public void FadeInStartsAtZeroAndStepsUpEachDelayAlsoWhilePaused()
    {
        EngineHost.LoadScene("Main Menu");
        AudioSource theme = AudioContainer.MainMenuTheme;
        theme.Stop();
        // Game time is stopped, so the fade can advance only on real time.
        Time.timeScale = 0f;
        float start = Time.realtimeSinceStartup;
        AudioContainer.FadeSound(theme, false, 0.1f);
        Assert.True(theme.isPlaying);
        // The first step is taken at once: 0.1 right after the call, then 0.2 after one more 0.1 s
        // delay.
        Assert.Equal(0.1f, theme.volume, 3);
        Until(() => theme.volume > 0.15f, "the fade's next step", 5);
        Assert.True(Time.realtimeSinceStartup >= start + 0.1f); // not before the delay, in real time
        Assert.Equal(0.2f, theme.volume, 3); // one step at a time
    }

    [Fact]
    public void TheSoundRegistryIsBuiltOnceAndKeptIntoTheGame()
    {
        EngineHost.LoadScene("Main Menu");
        AudioContainer kept = AudioContainer.me;
        EngineHost.LoadScene(LevelNames.gameLevel);
        Frames(1);
        // After the level load there is still exactly one container, and it is the same object.
        Assert.Single(Object.FindObjectsOfType<AudioContainer>());
        Assert.Same(kept, AudioContainer.me);
    }
}
