/*
 * Checks that languages are chosen by name, that texts fall back to English and then to the key
 * itself, and that an unknown language name selects English.
 */
using Mibelia;
using UnityEngine;
using Xunit;

public class LocalizationTests : GameTest
{
    [Fact]
    public void LanguagesAreChosenByNameAndTextsFallBackToEnglishThenToTheKey()
    {
        var localization = new GameObject("Localization").AddComponent<LocalizationManager>();

        localization.ChangeLang("English");
        Assert.Equal(0, localization.currentLanguageID);
        string english = localization.GetText("UI_CHOOSE_CONFIG");
        // A translated text, not the key handed back as is.
        Assert.NotEqual("UI_CHOOSE_CONFIG", english);

        localization.ChangeLang("FINNISH");
        Assert.Equal(1, localization.currentLanguageID);
        Assert.Equal(english, localization.GetText("UI_CHOOSE_CONFIG"));
        Assert.Equal("NO_SUCH_KEY", localization.GetText("NO_SUCH_KEY"));

        localization.ChangeLang("KLINGON");
        // English, not the Finnish chosen just before.
        Assert.Equal("ENGLISH", localization.CurrentLanguage());
    }
}
