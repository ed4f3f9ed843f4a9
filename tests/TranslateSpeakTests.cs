namespace Quavefen.Tests;

/// <summary>Translation and speech through the service stand-in.</summary>
public class TranslateSpeakTests
{
    private const string Sentence = "the child saw a big house";
    /// <summary>
    /// The start of the screen line that shows media playing, used both to wait for a play and to
    /// cut the screen text down to that line.
    /// </summary>
    private const string Media = "media: plays";

    private static PhoneSession Translated()
    {
        var phone = new PhoneSession();
        phone.Do("choose MainPivot 2");
        phone.Do("type TranslateBox " + Sentence);
        phone.Do("tap AppBarTranslate");
        // Waits for the exact result text, so that later steps start from a finished translation.
        phone.WaitFor("\"这 child saw 一大 house\" readonly");
        return phone;
    }

    /// <summary>
    /// The setup commands in first run before the word lookup, so settings they change are in force
    /// when the word page opens.
    /// </summary>
    private static PhoneSession WordPage(params string[] first)
    {
        var phone = new PhoneSession();
        foreach (var command in first) phone.Do(command);
        phone.Do("type WordBox go");
        phone.Do("click SearchListView 0");
        return phone;
    }

    private static string Temp(PhoneSession phone, string name) => Path.Combine(phone.DataDir, "TempState", name);

    [Fact]
    public void TranslateShowsTheTranslationAndAnEmptyBoxDoesNothing()
    {
        using var phone = new PhoneSession();
        phone.Do("choose MainPivot 2");
        phone.Do("tap AppBarTranslate");
        // With an empty box the result stays empty 500 ms after the tap.
        Assert.Contains("TranslateResultBox (TextBox) \"\" readonly", phone.Do("wait 500"));
        phone.Do("type TranslateBox " + Sentence);
        phone.Do("tap AppBarTranslate");
        Assert.Contains("TranslateResultBox (TextBox) \"这 child saw 一大 house\"", phone.WaitFor("一大"));
    }

    [Fact]
    public void ChoosingAnotherTargetLanguageSavesItAndTranslatesAgain()
    {
        using var phone = Translated();
        phone.Do("tap TranslateTypeButton");
        phone.Do("menu 1");
        Assert.Contains("TranslateResultBox (TextBox) \"這 child saw 一大 house\"", phone.WaitFor("這"));
        // The chosen menu entry is stored as the Int32 setting TranslateType with value 1.
        Assert.Contains("\"TranslateType\":[\"Int32\",\"1\"]", File.ReadAllText(Path.Combine(phone.DataDir, "settings.json")));
    }

    [Fact]
    public void TranslatePivotSpeakersSpeakTheTextAndTheTranslation()
    {
        using var phone = Translated();
        phone.Do("tap TranslateButton");
        var text = phone.WaitFor(Media);
        phone.Do("tap TranslateResultButton");
        var result = phone.WaitFor(Media);
        Assert.Contains(Media, text);
        Assert.Contains(Media, result);
        // Comparing the text from the media line on shows that the two speakers played different
        // things.
        Assert.NotEqual(text.Substring(text.IndexOf(Media)), result.Substring(result.IndexOf(Media)));
    }

    [Fact]
    public void WordPageSpeakButtonAndUkUsLinksSpeakInTheirVoices()
    {
        using var phone = WordPage();
        phone.Do("tap AppBar_Speak");
        Assert.Contains(Media, phone.WaitFor(Media));
        phone.Do("navigate ExpWebView http://www.dictionary.example/winrt/speak/_uk_/go");
        Assert.Contains(Media, phone.WaitFor(Media));
        phone.Do("navigate ExpWebView http://www.dictionary.example/winrt/speak/_us_/go");
        Assert.Contains(Media, phone.WaitFor(Media));
        // Byte arrays compare by reference, so each voice file is turned into a Base64 string to
        // make Distinct compare contents; three distinct strings mean three different voices.
        var voices = new[] { 1, 2, 3 }.Select(i => Convert.ToBase64String(File.ReadAllBytes(Temp(phone, $"voice{i}.mp3"))));
        Assert.Equal(3, voices.Distinct().Count());
    }

    [Fact]
    public void SoundLinksPlayTheDictionarySoundAndAWebSound()
    {
        using var phone = WordPage();
        phone.Do("navigate ExpWebView http://www.dictionary.example/winrt/sound/1/go");
        Assert.Contains("media: plays audio/wav", phone.WaitFor(Media));
        phone.Do("navigate ExpWebView http://www.dictionary.example/winrt/sound/http://api.dictservice.example/api/v2/speak?text=good%20day%20to%20you&voice=us");
        Assert.Contains("media: plays audio/mpeg", phone.WaitFor(Media));
        // The first four bytes must read "RIFF", the signature of a WAV file.
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Temp(phone, "voice2.mp3")), 0, 4));
    }

    [Fact]
    public void AutoSpeakWordSpeaksTheWordWhenItsPageOpens()
    {
        // Switch 1 of the dictionary pivot is off by default, so toggling it before the lookup
        // turns automatic speech on.
        using var phone = WordPage("tap AppBarButton#1", "choose MainPivot 1", "toggle ToggleSwitch#1", "back");
        Assert.Contains(Media, phone.WaitFor(Media));
    }

    [Fact]
    public void PopupSpeakerSpeaksTheTappedWord()
    {
        using var phone = WordPage();
        phone.Do("navigate ExpWebView http://www.dictionary.example/winrt/selectWord/come");
        // The popup setting is on by default, so the select link shows a popup whose speaker
        // button is waited for.
        phone.WaitFor("SpeechButton");
        phone.Do("tap SpeechButton");
        Assert.Contains(Media, phone.WaitFor(Media));
    }
}
