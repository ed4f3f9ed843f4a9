namespace Quavefen.Tests;

/// <summary>Live search, history, the word page and opening a word by protocol.</summary>
public class LookupTests
{
    /// <summary>
    /// The suffix picks the action, such as selectWord/, dic/ or cg/, followed by a word.
    /// </summary>
    private const string Link = "navigate ExpWebView http://www.dictionary.example/winrt/";
    private const string GoMeaning = "| v. to move or travel from one place to another";

    /// <summary>
    /// Enter opens the first real result; the meaning is waited for because the page fills in after
    /// the navigation.
    /// </summary>
    private static PhoneSession OpenGo()
    {
        var phone = new PhoneSession();
        phone.Do("type WordBox go");
        phone.Do("key WordBox Enter");
        phone.WaitFor(GoMeaning);
        return phone;
    }

    [Fact]
    public void LiveSearchShowsResultsSuggestionsAndHistoryAndEnterOpensFirstResult()
    {
        using var phone = new PhoneSession();
        // Coming back to the search pivot does not make Enter open the word twice.
        phone.Do("choose MainPivot 1");
        phone.Do("choose MainPivot 0");
        var go = phone.Do("type WordBox go");
        // Typing go lists a word-forms row first, then go itself, then words starting with go such
        // as good.
        Assert.Contains("[0] go | Word forms of go", go);
        Assert.Contains("[1] go | v. to move or travel", go);
        Assert.Contains("[2] good | adj. of a high standard", go);
        var went = phone.Do("type WordBox went");
        Assert.Contains("[0] went | Word forms of went", went);
        // went leads back to its original form go.
        Assert.Contains("[1] go | Original form: go", went);
        Assert.Contains("[0] zzzz | Not found here. Search online", phone.Do("type WordBox zzzz"));
        // Only suggestions: Enter opens nothing.
        Assert.Contains("page: MainPage", phone.Do("key WordBox Enter"));
        phone.Do("type WordBox go");
        Assert.Contains(GoMeaning, phone.Do("key WordBox Enter"));
        phone.Do("back");
        // A single space shows history instead of results: one row, go.
        var history = phone.Do("type WordBox \" \"");
        Assert.Contains("SearchListView (ListView) 1 item", history);
        Assert.Contains("[0] go | v. to move", history);
    }

    [Fact]
    public void HistoryButtonListsLookedUpWordsAndHoldingDeletesOne()
    {
        using var phone = new PhoneSession();
        // Looks up come and then good, returning each time, so history lists good newest first.
        foreach (var word in new[] { "come", "good" })
        {
            phone.Do("type WordBox " + word);
            phone.Do("key WordBox Enter");
            phone.WaitFor("page: WordDetailPage");
            phone.Do("back");
        }
        var history = phone.Do("tap AppBarHistory");
        Assert.Contains("[0] good | adj.", history);
        Assert.Contains("[1] come | v.", history);
        // Opening come moves it up in the stored history, but not on the screen: the delete goes by the row's word.
        phone.Do("click SearchListView 1");
        phone.Do("back");
        Assert.Contains("[0] delete", phone.Do("hold SearchListView 0"));
        var left = phone.Do("menu 0");
        Assert.Contains("SearchListView (ListView) 1 item", left);
        Assert.Contains("[0] come | v.", left);
        phone.End();

        // A new session on the same data folder reads the stored history, which no longer has
        // good.
        using var again = new PhoneSession(phone.DataDir);
        again.Do("type WordBox c");
        var stored = again.Do("tap AppBarHistory");
        Assert.Contains("[0] come | v.", stored);
        Assert.DoesNotContain("good", stored);
    }

    [Fact]
    public void WordPageJumpsToSectionsSwitchesToFormsAndStepsThroughTheList()
    {
        using var phone = OpenGo();
        Assert.Contains("script: JumpScrollViewDicAction(\"d1s1\")", phone.Do("tap AppBarButton#5"));
        // Button 8 switches the page to the forms of go.
        var forms = phone.Do("tap AppBarButton#8");
        Assert.Contains("| past tense went", forms);
        Assert.Contains("\"Forms of go\" secondary", forms);
        Assert.DoesNotContain("NextWordButton", forms);
        // Prev and next are hidden in forms view and appear after the assist button.
        Assert.Contains("NextWordButton (Button)", phone.Do("tap AAppBar_Assist"));
        // Opened by Enter at position 1 of the search list (after the forms suggestion): prev and next step from there.
        Assert.Contains("| good\n", phone.Do("tap NextWordButton"));
        // Next walks on through the list: goose, then a row showing went's past-tense text, and
        // prev steps back to goose.
        Assert.Contains("| goose\n", phone.Do("tap NextWordButton"));
        Assert.Contains("| past tense went", phone.Do("tap NextWordButton"));
        Assert.Contains("| goose\n", phone.Do("tap PrevWordButton"));
        // The forms view was for the opened page only: the list's entry still opens as the entry.
        phone.Do("tap NextWordButton");
        Assert.Contains(GoMeaning, phone.Do("tap NextWordButton"));
    }

    [Fact]
    public void WordPageTapsWordsFollowsLinksGoesBackThroughJumpsAndHome()
    {
        using var phone = OpenGo();
        // selectWord/ shows a popup with the tapped word's short meaning.
        var popup = phone.Do(Link + "selectWord/come");
        Assert.Contains("popup: SimpleExpPopup", popup);
        Assert.Contains("SimpleExpTextBlock (TextBlock) \"v. to move towards the speaker", popup);
        // Tapping the short explanation jumps to the word; the page's script answers its scroll position.
        var come = phone.Do("tap SimpleExpTextBlock");
        Assert.DoesNotContain("popup:", come);
        Assert.Contains("| come back: to return", come);
        // The page reports scroll position 120, which is replayed later when going back.
        phone.Do("notify ExpWebView cmd://lastY/120");
        Assert.Contains("SimpleExpWordTextBlock (TextBlock) \"leave\"", phone.Do(Link + "dic/leave"));
        // cg/ opens the forms view for came under come.
        var cg = phone.Do(Link + "cg/came");
        Assert.Contains("\"Forms of come\" secondary", cg);
        phone.Do("notify ExpWebView cmd://lastY/0");
        Assert.Contains("| come back: to return", phone.Do("back"));
        // Each back undoes one jump; returning to go replays the stored position through
        // restoreLastPostionY.
        var first = phone.Do("back");
        Assert.Contains(GoMeaning, first);
        Assert.Contains("script: restoreLastPostionY(\"120\")", first);
        phone.Do("notify ExpWebView cmd://lastY/0");
        phone.Do(Link + "cg/went");
        Assert.Contains("page: MainPage", phone.Do("tap AppBar_Home"));
    }

    [Fact]
    public void ProtocolOpensTheWordPageAndHomeLeadsToTheMainPage()
    {
        // The protocol argument goes on the host's command line; went opens on go's entry, loaded
        // after launch.
        using var phone = new PhoneSession(argument: "quavefen://app/dict/went");
        Assert.Contains("page: WordDetailPage", phone.Screen);
        Assert.Contains(GoMeaning, phone.WaitFor(GoMeaning));
        Assert.Contains("page: MainPage", phone.Do("tap AppBar_Home"));
    }
}
