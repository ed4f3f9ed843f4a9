namespace Quavefen.Tests;

/// <summary>Settings, feedback, rating and review.</summary>
public class SettingsReviewTests
{
    /// <summary>
    /// Header texts of the general pivot's switches, in ToggleSwitch index order, so Switches can
    /// match each index to its header.
    /// </summary>
    private static readonly string[] General = { "Lock the screen in portrait", "Use the system accent colour", "Show the keyboard at start", "Use the English keyboard", "Sync automatically" };
    /// <summary>
    /// Header texts of the dictionary pivot's switches, in ToggleSwitch index order.
    /// </summary>
    private static readonly string[] Dict = { "Show short explanations in lists", "Speak the word when it opens", "Tap a word on the word page to look it up", "Show a tapped word's explanation in a popup" };
    private const string Select = "navigate ExpWebView http://www.dictionary.example/winrt/selectWord/come";

    /// <summary>
    /// Opens a session, or reopens one on dataDir, taps the app bar's second button and moves
    /// MainPivot to the given index; for example, 4 reaches the pivot that holds the suggestion and
    /// rate buttons.
    /// </summary>
    private static PhoneSession Settings(string dataDir = null, int pivot = 0)
    {
        var phone = new PhoneSession(dataDir);
        phone.Do("tap AppBarButton#1");
        phone.Do("choose MainPivot " + pivot);
        return phone;
    }

    /// <summary>
    /// Runs the commands in order and returns the screen only after the last one, so the assertion
    /// sees the state they all left.
    /// </summary>
    private static string Do(PhoneSession phone, params string[] commands)
    {
        foreach (var command in commands) phone.Do(command);
        return phone.Screen;
    }

    /// <summary>
    /// Each character of states gives one switch, '1' for on and anything else for off; with
    /// "10111", switch 0 must read on, switch 1 off and the rest on. states must be at least as
    /// long as headers or the index goes out of range.
    /// </summary>
    private static void Switches(string screen, string[] headers, string states)
    {
        for (var i = 0; i < headers.Length; i++)
            Assert.Contains($"ToggleSwitch#{i} {(states[i] == '1' ? "on" : "off")} header=\"{headers[i]}\"", screen);
    }

    [Fact]
    public void SwitchesShowTheStoredSettingsAndStoreTheirChanges()
    {
        using var phone = Settings();
        Assert.Contains("MainPivot (Pivot): *general | dictionary | account | licence | about", phone.Screen);
        Switches(phone.Screen, General, "10111");
        // Toggling every switch once flips each state, so "10111" becomes "01000".
        Switches(Do(phone, "toggle ToggleSwitch#0", "toggle ToggleSwitch#1", "toggle ToggleSwitch#2", "toggle ToggleSwitch#3", "toggle ToggleSwitch#4"), General, "01000");
        Switches(phone.Do("choose MainPivot 1"), Dict, "1011");
        Switches(Do(phone, "toggle ToggleSwitch#0", "toggle ToggleSwitch#1", "toggle ToggleSwitch#2", "toggle ToggleSwitch#3"), Dict, "0100");
        var stored = File.ReadAllText(Path.Combine(phone.DataDir, "settings.json"));
        // A trailing '*' marks the keys expected stored as True; EndsWith gives a bool, which
        // prints as True or False. For example, "UseSystemColor*" must appear as
        // "UseSystemColorKey":["Boolean","True"], and "AutoSync" as
        // "AutoSyncKey":["Boolean","False"].
        foreach (var key in "DisableScreenLandscape AutoPopKeyBoard AutoChooseEnglishKeyBoard AutoSync ShowTranslateAtList TouchSearchAtDetailPage UseSystemColor* AutoSpeakWord*".Split(' '))
            Assert.Contains($"\"{key.TrimEnd('*')}Key\":[\"Boolean\",\"{key.EndsWith('*')}\"]", stored);
        // This key ends in a lower-case "key", so it cannot go through the "{key}Key" pattern
        // above.
        Assert.Contains("\"ShowExpUsePopWindowkey\":[\"Boolean\",\"False\"]", stored);
        phone.End();

        // A new session on the same data directory must show the changed states, which proves they
        // were stored and not only kept in memory.
        using var again = Settings(phone.DataDir);
        Switches(again.Screen, General, "01000");
        Switches(again.Do("choose MainPivot 1"), Dict, "0100");
    }

    [Fact]
    public void PortraitLockAndThemeChangeThePhone()
    {
        using var phone = Settings();
        Assert.Contains("rotation Portrait", phone.Do("rotate"));
        // Once switch 0 is toggled off, the same rotate command is expected to leave the page in
        // landscape.
        Assert.Contains("orientation: Landscape", Do(phone, "toggle ToggleSwitch#0", "rotate"));
        Assert.Contains("toast: The new theme applies after the app restarts.", phone.Do("choose SettingThemeComboBox 1"));
        // The reported theme stays unchanged until restart; only the session opened below on the
        // same data directory shows the other theme.
        Assert.Contains("phone: theme Light", phone.Screen);
        phone.End();
        using var again = new PhoneSession(phone.DataDir);
        Assert.Contains("phone: theme Dark", again.Screen);
    }

    [Fact]
    public void DictionarySettingsChangeTheListsAndTheWordPage()
    {
        using var phone = Settings(null, 1);
        // From the dictionary defaults "1011" this turns short explanations off, speaking on and
        // the popup off, and picks font entry 3, which the word page is expected to set as size
        // 18.
        Do(phone, "toggle ToggleSwitch#0", "toggle ToggleSwitch#1", "toggle ToggleSwitch#3", "choose SettingFontComboBox 3", "back");
        // Without short explanations the list rows hold only the words.
        Assert.Contains("[0] went\n  [1] go\n", phone.Do("type WordBox went"));
        var page = phone.Do("click SearchListView 0");
        Assert.Contains("script: setFontSize(\"18\")", page);
        Assert.Contains("media: plays", phone.WaitFor("media: plays"));
        // No popup: the tapped word opens in the page.
        Assert.Contains("explain_2.html", phone.Do(Select));
        // Turns switch 2 off as well, then opens the word again so the same select link is tried
        // under the new setting.
        Do(phone, "tap AppBar_Home", "tap AppBarButton#1", "choose MainPivot 1", "toggle ToggleSwitch#2", "back", "click SearchListView 0");
        Assert.Contains("explain_3.html", phone.Do(Select));
    }

    [Fact]
    public void ClearButtonsAskThenClearHistoryStudyWordsAndNotes()
    {
        using var phone = new PhoneSession();
        // Leaves one history entry, one studied word and one note, so that each count below starts
        // at 1.
        Do(phone, "type WordBox go", "click SearchListView 1", "tap AppBar_AddStudyFlag", "navigate ExpWebView http://www.dictionary.example/winrt/cmd/doEditNote",
            "type TextBox#0 to move", "menu 0", "back", "choose MainPivot 1");
        // Each clear goes through the settings pivot, answers the dialog, and ends on MainPivot 1
        // so the returned screen shows the word-book counts.
        string Clear(int button, string answer) =>
            Do(phone, "tap AppBarButton#1", "choose MainPivot 2", "tap Button#" + button, "answer " + answer, "back", "choose MainPivot 0", "choose MainPivot 1");
        // Answering No to each of the three clear buttons must leave every count at 1.
        foreach (var button in new[] { 2, 3, 4 }) Clear(button, "No");
        Assert.Contains("[0] History | 1\n  [1] Notes | 1\n  [2] All study words | 1", phone.Screen);
        Assert.Contains("[0] go", Do(phone, "choose MainPivot 0", "tap AppBarHistory"));
        Assert.Contains("dialog: \"Tips\"\n  \"Delete all notes?\"", Do(phone, "tap AppBarButton#1", "choose MainPivot 2", "tap Button#3"));
        Do(phone, "answer Yes", "back", "choose MainPivot 0");
        Assert.Contains("[1] Notes | 0\n  [2] All study words | 1", phone.Do("choose MainPivot 1"));
        // Button 2 clears study words and button 4 clears history.
        Assert.Contains("[1] Notes | 0\n  [2] All study words | 0", Clear(2, "Yes"));
        Assert.Contains("[0] History | 0", Clear(4, "Yes"));
        // The history list is checked through the app bar, after typing a new word, to show that
        // nothing was kept.
        Assert.Contains("SearchListView (ListView) 0 items", Do(phone, "choose MainPivot 0", "type WordBox x", "tap AppBarHistory"));
    }

    [Fact]
    public void SuggestionIsSentToTheService()
    {
        using var phone = Settings(null, 4);
        Do(phone, "tap Button#0", "type MailBox reader@example.com", "type ContentBox \"more idioms please\"");
        phone.Do("tap DoneAppBarButton");
        Assert.Contains("toast: Thank you. Your suggestion has been sent.", phone.WaitFor("toast:"));
        Assert.Contains("page: SettingPage", phone.Screen);
        var kept = File.ReadAllText(Path.Combine(Path.GetDirectoryName(ServiceStandIn.Env["SSL_CERT_FILE"]), "suggestions.json"));
        Assert.Contains("\"q\": \"more idioms please\"", kept);
    }

    [Fact]
    public void SuggestionWithoutEmailWithABadEmailOrWithoutTextIsRefused()
    {
        using var phone = Settings(null, 4);
        phone.Do("tap Button#0");
        Assert.Contains("\"Please enter your email address.\"", phone.Do("tap DoneAppBarButton"));
        // Each refusal is a dialog; "answer 0" closes it before the next attempt.
        Assert.Contains("\"Please enter a valid email address.\"", Do(phone, "answer 0", "type MailBox reader", "tap DoneAppBarButton"));
        Assert.Contains("\"Please write your suggestion.\"", Do(phone, "answer 0", "type MailBox reader@example.com", "tap DoneAppBarButton"));
        // After the last refusal the session must still be on the suggestion page once 500 ms have
        // passed.
        Assert.Contains("page: SuggestPage", Do(phone, "answer 0", "wait 500"));
    }

    [Fact]
    public void RateOpensTheStoreReviewPage()
    {
        using var phone = Settings(null, 4);
        Assert.Contains("Button#1 \"Rate and review\"", phone.Screen);
        Assert.Contains("launch: ms-windows-store:reviewapp?appid=00000000-0000-0000-0000-000000000000", phone.Do("tap Button#1"));
    }

    [Fact]
    public void ReviewButtonOpensTheExamPage()
    {
        using var phone = new PhoneSession();
        Do(phone, "type WordBox go", "click SearchListView 1", "tap AppBar_AddStudyFlag", "back", "type WordBox come", "click SearchListView 1", "tap AppBar_AddStudyFlag", "back", "choose MainPivot 3");
        var screen = phone.Do("tap Button#0");
        // The exam page's init call carries a blanked question for the word and a progress of
        // 0/10.
        Assert.Matches("ExamWebView \\(WebView\\) ms-appx-web:///Html/review/exam.html\n  script: init\\(\"'v. to move or travel.*____go',0,'0/10'\"\\)", screen);
        Assert.DoesNotContain("error:", screen);
        phone.Do("back");
        Assert.Matches("script: init\\(\"'v. to move towards.*____come',0,'0/10'\"\\)", phone.Do("tap Button#0"));
    }

    [Fact]
    public void ChoosingABookGoesBackToTheReviewPivot()
    {
        using var phone = new PhoneSession();
        Do(phone, "choose MainPivot 3", "tap AppBarReviewSelect");
        // Waits for the sixth row before clicking it, since the list fills after the page opens.
        Assert.Contains("page: ReviewBookSelectPage", phone.WaitFor("[5] Dict 0"));
        Assert.Contains("MainPivot (Pivot): search | word books | translate | *review", phone.Do("click ListView 5"));
    }

    [Fact]
    public void OnlineBookListShowsTheServiceBooksByCategory()
    {
        using var phone = new PhoneSession();
        Do(phone, "choose MainPivot 3", "tap AppBarReviewSelect", "tap AppBarButton#0");
        var screen = phone.WaitFor("Science basics");
        // Row numbers run on across the groups, so the first row of the Science group is [5].
        Assert.Contains("group: \"Exams\"\n  [0] CET-4 core words\n  [1] CET-6 core words\n  [2] IELTS academic list\n  group: \"Everyday English\"", screen);
        Assert.Contains("group: \"Science\"\n  [5] Science basics", screen);
    }
}
