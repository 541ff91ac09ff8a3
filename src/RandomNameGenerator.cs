/*
 * Builds random first and last names by joining fragments from fixed string tables, drawing each
 * piece with UnityEngine.Random.
 */
using UnityEngine;

public class RandomNameGenerator
{

    public static string[] beginningSyl = new string[] { "Mi", "Kha", "Jo", "Jor" ,"Ja", "Je", "Ma", "Mel", "De", "Da", "Ly", "Cla", "Ca", "Cle", "Co", "Scro", "Mc", "Bri", "Bra", "Lo", "Kath", "Bo", "El", "En", "Ty" };
    public static string[] midSyl = new string[] { "de", "di", "ni", "cha", "ns", "re", "ra", "ti", "nu", "bo", "og", "el", "or", "an", "and" };
    public static string[] endSyl = new string[] { "el", "n", "e", "ey", "da", "er", "le", "en", "ja", "ge", "rine", "leen", "na", "re", "ne", "len" };

    public static string[] consenants = new string[] { "b", "c", "d", "f", "g", "h", "j", "k", "l", "m", "n", "p", "q", "r", "s", "t", "v", "w", "x", "z", "th", "ch", "st", "rt", "rn", "ns", "ll", "nt", "ck", "rk"};
    public static string[] vowels = new string[] { "a", "e", "i", "o", "u", "ou", "oo", "ee", "ie", "ae", "ia"};

    public static string[] lastNameStartParts = new string[] { "Mc", "O'", "Mac", "Monte", "Di", "Dogh", "Jon" };
    public static string[] midBits = new string[] { "booger", "Van", "Von", "De", "Der", "Con", "Col", "della", "del", "via", "laugh", "Dir", "For" };
    public static string[] lastNameEndBits = new string[] { "son", "on", "man", "er", "balls", " the fifth", " the third", "erra", "isa", "esta", "rosa", "kov", "ville", "san", "ner", "viche", "elli", "veer", "lin", "enzo", "bes" };

    public static string GenerateNameSimple()
    {
        return beginningSyl[Random.Range(0, beginningSyl.Length - 1)];
    }

    /// <summary>
    /// One start syllable, then a middle syllable for as long as each new draw is below 0.4, then
    /// an end syllable. This gives no middle syllable with chance 0.6 and exactly one with chance
    /// 0.24.
    /// </summary>
    public static string GenerateNameLong()
    {
        string result = beginningSyl[Random.Range(0, beginningSyl.Length)];
        for (float val = Random.value; val < .4f; val = Random.value)
        {
            result += midSyl[Random.Range(0, midSyl.Length)];
        }
        result += endSyl[Random.Range(0, endSyl.Length)];
        return result;
    }

    /// <summary>
    /// Adds consonant-vowel pairs while each draw is above 0.3, then adds a final consonant on a
    /// coin flip. The result is empty when the first draw is at most 0.3 and the final flip fails.
    /// </summary>
    public static string RandomAlternatingLetterGenerator()
    {
        float chance = Random.value;
        string result = string.Empty;
        while (chance > .3f)
        {
            result += consenants[Random.Range(0, consenants.Length)] + vowels[Random.Range(0, vowels.Length)];
            chance = Random.value;
        }
        if (Random.value > .5f)
        {
            result += consenants[Random.Range(0, consenants.Length)];
        }
        return result;
    }

    /// <summary>
    /// About 15% of names get a prefix; every name gets a middle part and an ending. Some endings
    /// begin with a space, which makes multi-word names.
    /// </summary>
    public static string RandomLastNameAssembler()
    {
        string result = string.Empty;
        if (Random.value > .85f)
        {
            result += lastNameStartParts[Random.Range(0, lastNameStartParts.Length - 1)];
        }
        result += midBits[Random.Range(0, midBits.Length - 1)];
        result += lastNameEndBits[Random.Range(0, lastNameEndBits.Length - 1)];
        return result;
    }

    /// <summary>
    /// Like RandomLastNameAssembler, but the integer Random.Range(1, 3) gives one or two endings.
    /// </summary>
    public static string RandomSillyLastNameAssembler()
    {
        string result = string.Empty;
        if (Random.value > .85f)
        {
            result += lastNameStartParts[Random.Range(0, lastNameStartParts.Length - 1)];
        }
        result += midBits[Random.Range(0, midBits.Length - 1)];
        for (int i = Random.Range(1, 3); i > 0; i--)
        {
            result += lastNameEndBits[Random.Range(0, lastNameEndBits.Length - 1)];
        }
        return result;
    }

}
