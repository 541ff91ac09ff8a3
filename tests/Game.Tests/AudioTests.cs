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
    public void FadeInStartsAtZeroAndStepsUpEachDelay()
    {
        EngineHost.LoadScene("Main Menu");
        AudioSource theme = AudioContainer.MainMenuTheme;
        theme.Stop();
        AudioContainer.FadeSound(theme, false, 0.1f);
        Assert.True(theme.isPlaying);
        Assert.Equal(0.1f, theme.volume, 3);
        Frames(6);
        Assert.Equal(0.2f, theme.volume, 3);
    }
}
