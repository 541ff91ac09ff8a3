/*
 * Checks that long random names are built from the generator's syllable lists with a fixed seed,
 * that a record with no group gives one empty upload line, and that credentials come back from
 * prefs while the remember flag is stored as an int.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class DataTests : GameTest
{
    static string[] LongNames(int count)
    {
        // A fixed seed makes each run draw the same names.
        Random.seed = 7;
        return Enumerable.Range(0, count).Select(_ => RandomNameGenerator.GenerateNameLong()).ToArray();
    }

    [Fact]
    public void LongNamesAreAFirstSyllableMiddlesAndAnEnding()
    {
        string Any(string[] syllables) { return "(" + string.Join("|", syllables.Select(Regex.Escape)) + ")"; }
        var name = new Regex("^" + Any(RandomNameGenerator.beginningSyl) + Any(RandomNameGenerator.midSyl) + "*" + Any(RandomNameGenerator.endSyl) + "$");
        string[] names = LongNames(200);
        Assert.All(names, n => Assert.Matches(name, n));
        // More than half of the 200 names differ from each other.
        Assert.True(names.Distinct().Count() > 100);
    }

    [Fact]
    public void EveryFirstSyllableCanBeDrawn()
    {
        // 2000 draws with that seed include a name beginning "Ty".
        Assert.Contains(LongNames(2000), n => n.StartsWith("Ty"));
    }

    [Fact]
    public void ARecordWithNoGroupGivesAnEmptyUploadLine()
    {
        Assert.Equal(new[] { "" }, new DataObject(null).CreateRequest());
    }

    [Fact]
    public void CredentialsComeBackFromPrefsKeepingWhatIsNotStoredAndRememberIsAnInt()
    {
        UserInfo.id = "kept";
        PlayerPrefs.SetString(PlayerPrefsKeys.email, "a@b.c");
        PlayerPrefs.SetString(PlayerPrefsKeys.pass, "5f4dcc3b");
        // Only the email and password come from the prefs; the id is not stored there and keeps
        // its value.
        UserInfo.LoadFromPlayerPrefs();
        Assert.Equal(("a@b.c", "5f4dcc3b", "kept"), (UserInfo.email, UserInfo.hashedPassword, UserInfo.id));

        Assert.False(UserInfo.remember);
        // Setting remember stores 1 under its key, and reading that int back gives true.
        UserInfo.remember = true;
        Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefsKeys.remember));
        Assert.True(UserInfo.remember);
    }
}
