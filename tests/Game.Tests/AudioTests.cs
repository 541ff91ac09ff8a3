using UnityEngine;
using Xunit;

public class AudioTests : GameTest
{
    [Fact]
    public void MuteComesBackFromThePrefAndIsSavedOnQuit()
    {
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
        Time.timeScale = 0f;
        AudioContainer.FadeSound(theme, false, 0.1f);
        Assert.True(theme.isPlaying);
        Assert.Equal(0.1f, theme.volume, 3);
        for (int i = 0; i < 7; i++) { System.Threading.Thread.Sleep(20); Frames(1); }
        Assert.Equal(0.2f, theme.volume, 3);
    }

    [Fact]
    public void TheSoundRegistryIsBuiltOnceAndKeptIntoTheGame()
    {
        EngineHost.LoadScene("Main Menu");
        AudioContainer kept = AudioContainer.me;
        EngineHost.LoadScene(LevelNames.gameLevel);
        Frames(1);
        Assert.Single(Object.FindObjectsOfType<AudioContainer>());
        Assert.Same(kept, AudioContainer.me);
    }
}
