/*
 * Tests for word books, study lists and notes, each on a fresh phone session. Helpers add a word
 * book, look up a word, open an item's hold menu and return to the word-book pivot, each returning
 * the screen text so a test can assert on it directly. The pivot rows are fixed in order: History,
 * Notes, All study words, then the user's word books from row 3. Several tests check that a change
 * made on one page shows as a changed count on that pivot.
 */
namespace Quavefen.Tests;

/// <summary>Word books, study lists and notes.</summary>
public class WordBookTests
{
    /// <summary>
    /// Navigating the word page's web view to this prefix plus a command name runs that page
    /// command, for example "studyflag3" or "doEditNote".
    /// </summary>
    private const string Cmd = "navigate ExpWebView http://www.dictionary.example/winrt/cmd/";

    /// <summary>
    /// Returns the screen after saving; with an empty name it is still the editor page.
    /// </summary>
    private static string AddBook(PhoneSession phone, string name)
    {
        phone.Do("choose MainPivot 1");
        phone.Do("tap RightPanel");
        phone.Do("type NameTextBox " + name);
        return phone.Do("tap SaveAppBarButton");
    }

    /// <summary>
    /// item is the row of the search list to open, which depends on the words the typed text
    /// matches.
    /// </summary>
    private static string Look(PhoneSession phone, string word, int item)
    {
        phone.Do("choose MainPivot 0");
        phone.Do("type WordBox " + word);
        return phone.Do("click SearchListView " + item);
    }

    /// <summary>
    /// Holding an item opens its menu, and choice is the menu row to pick.
    /// </summary>
    private static string Menu(PhoneSession phone, string item, int choice)
    {
        phone.Do("hold " + item);
        return phone.Do("menu " + choice);
    }

    private static string Pivot(PhoneSession phone)
    {
        phone.Do("back");
        return phone.Do("choose MainPivot 1");
    }

    [Fact]
    public void WordBookPivotListsCountsOpensSetsDefaultAndDeletes()
    {
        using var phone = new PhoneSession();
        Assert.Contains("[3] Verbs | 0", AddBook(phone, "Verbs"));
        // Menu choice 1 on a word-book row makes it the default, shown by the tick.
        Assert.Contains("[3] Verbs | 0 | \u2713", Menu(phone, "StudyMainListView 3", 1));

        // A starred word goes into the default word book.
        Look(phone, "go", 1);
        phone.Do("tap AppBar_AddStudyFlag");
        var screen = Pivot(phone);
        Assert.Contains("[0] History | 1", screen);
        Assert.Contains("[1] Notes | 0", screen);
        Assert.Contains("[2] All study words | 1", screen);
        // Starring "go" raises History, All study words and the default book Verbs to 1, while
        // Notes stays 0.
        Assert.Contains("[3] Verbs | 1 | \u2713", screen);

        // The History row can only be opened, and lists the looked-up words.
        Assert.EndsWith("menu:\n  [0] open\n", phone.Do("hold StudyMainListView 0"));
        phone.Do("menu 0");
        screen = phone.WaitFor("page: StudyListPage");
        Assert.Contains("CategoryNameText (TextBlock) \"History\"", screen);
        Assert.Contains("[0] go", screen);
        phone.Do("back");

        Menu(phone, "StudyMainListView 3", 0);
        screen = phone.WaitFor("page: StudyListPage");
        Assert.Contains("CategoryNameText (TextBlock) \"Verbs\"", screen);
        Assert.Contains("[0] go", screen);

        phone.Do("back");
        // Menu choice 3 deletes the book; the starred word stays studied, so All study words still
        // counts 1.
        screen = Menu(phone, "StudyMainListView 3", 3);
        Assert.DoesNotContain("Verbs", screen);
        Assert.Contains("[2] All study words | 1", phone.Do("wait 300"));
    }

    [Fact]
    public void AddAndRenameWordBook()
    {
        using var phone = new PhoneSession();
        // An empty name saves nothing.
        Assert.Contains("page: StudyCategoryEditorPage", AddBook(phone, ""));
        phone.Do("type NameTextBox Verbs");
        Assert.Contains("[3] Verbs | 0", phone.Do("tap SaveAppBarButton"));

        var screen = Menu(phone, "StudyMainListView 3", 2);
        Assert.Contains("PageTitleTextBlock (TextBlock) \"Edit word book\"", screen);
        Assert.Contains("NameTextBox (TextBox) \"Verbs\"", screen);
        phone.Do("type NameTextBox Actions");
        screen = phone.Do("tap SaveAppBarButton");
        Assert.Contains("[3] Actions | 0", screen);
        Assert.DoesNotContain("Verbs", screen);
        // The new name must also reach the user file under LocalState.
        Assert.Contains("\"Actions\"", File.ReadAllText(Path.Combine(phone.DataDir, "LocalState", "quavefen_user.json")));
    }

    [Fact]
    public void WordPageAddsToWordBookSetsStarsAndNotes()
    {
        using var phone = new PhoneSession();
        AddBook(phone, "Verbs");
        // The notes list, shown empty first, shows the note later.
        phone.Do("click StudyMainListView 1");
        phone.WaitFor("Nothing here yet.");
        phone.Do("back");
        Look(phone, "go", 1);
        // studyflag0 shows the word-book list, and picking a book returns to the word page.
        Assert.Contains("[0] Verbs", phone.Do(Cmd + "studyflag0"));
        Assert.Contains("page: WordDetailPage", phone.Do("click CategoryListView 0"));
        // This is expected to give the word four of five stars, as checked further on.
        phone.Do(Cmd + "studyflag4");
        Assert.Contains("flyout:", phone.Do(Cmd + "doEditNote"));
        // Markup and an ampersand in the note must come back as plain text, not be read as HTML.
        phone.Do("type TextBox#0 \"to <b>move</b> & go\"");
        phone.Do("menu 0");
        // The notes command opens the note again.
        Assert.Contains("TextBox#0 \"to <b>move</b> & go\"", phone.Do("tap AppBarButton#9"));
        phone.Do("back");

        // The popup's star studies the word shown in it.
        phone.Do(Cmd.Replace("cmd/", "dic/good"));
        phone.Do("tap StarButton");
        phone.Do("back");

        Look(phone, "go", 1);
        var screen = phone.WaitFor("Note : to <b>move</b> & go");
        Assert.Contains("Study \u2605 \u2605 \u2605 \u2605 \u2606", screen);
        // The note is shown as the text it is.
        Assert.Contains("Note : to <b>move</b> & go", screen);
        screen = Pivot(phone);
        Assert.Contains("[1] Notes | 1", screen);
        Assert.Contains("[2] All study words | 2", screen);
        Assert.Contains("[3] Verbs | 1", screen);
        // The Notes list shows the word with its note text.
        Assert.Contains("[0] go | to <b>move</b> & go", phone.Do("click StudyMainListView 1"));

        // The app bar star takes a studied word off the list and out of its word book.
        phone.Do("back");
        Look(phone, "go", 1);
        // "go" is studied now, so the app bar star removes it from the study list and from Verbs,
        // leaving only "good".
        phone.Do("tap AppBar_AddStudyFlag");
        screen = Pivot(phone);
        Assert.Contains("[2] All study words | 1", screen);
        Assert.Contains("[3] Verbs | 0", screen);
    }

    [Fact]
    public void StudyListGroupsSortsOpensEditsAndDeletes()
    {
        using var phone = new PhoneSession();
        Look(phone, "go", 1);
        phone.Do(Cmd + "studyflag3");
        // After a star link the app bar star takes the word off the study list.
        Assert.Contains("script: hideStarView()", phone.Do("tap AppBar_AddStudyFlag"));
        phone.Do(Cmd + "studyflag3");
        // Stars two more words; the sorted list below shows them as come and good besides go.
        foreach (var (word, item) in new[] { ("go", 2), ("come", 1) })
        {
            phone.Do("back");
            Look(phone, word, item);
            phone.Do("tap AppBar_AddStudyFlag");
        }
        Pivot(phone);
        phone.Do("click StudyMainListView 2");
        var screen = phone.WaitFor("group:");
        // By default the list groups words by the day they were studied.
        Assert.Contains("group: \"" + DateTime.Now.ToString("yyyy-MM-dd") + "\"", screen);
        Assert.Contains("3 items", screen);

        phone.Do("tap AppBarSort");
        screen = phone.Do("menu 1");
        // Sort choice 1 groups by stars: "go" has three and heads the list, the others have one.
        Assert.Matches("group: \"\u2605\u2605\u2605\"\\s+\\[0\\] go\\s+group: \"\u2605\"", screen);
        phone.Do("tap AppBarSort");
        screen = phone.Do("menu 2");
        // Sort choice 2 groups by first letter, giving come, then go and good.
        Assert.Matches("group: \"C\"\\s+\\[0\\] come\\s+group: \"G\"\\s+\\[1\\] go\\s+\\[2\\] good", screen);

        // Next and previous go on through the groups.
        Assert.Matches("html\n  \\| come\n", phone.Do("click ListView 0"));
        phone.Do("tap AAppBar_Assist");
        // Next and previous move across group borders: come, go, good, then back to go and come.
        foreach (var (button, word) in new[] { ("Next", "go"), ("Next", "good"), ("Prev", "go"), ("Prev", "come") })
            Assert.Matches("html\n  \\| " + word + "\n", phone.Do("tap " + button + "WordButton"));
        phone.Do("back");

        // Menu choice 1 on the first row opens its note editor, and choice 0 then opens the word
        // with the note shown.
        Menu(phone, "ListView 0", 1);
        phone.Do("type TextBox#0 hello");
        phone.Do("menu 0");
        Menu(phone, "ListView 0", 0);
        Assert.Contains("Note : hello", phone.WaitFor("Note : hello"));
        Assert.Matches("html\n  \\| go\n", phone.Do("tap NextWordButton"));
        phone.Do("back");

        // Menu choice 2 on row 2 deletes "good", leaving two items.
        screen = Menu(phone, "ListView 2", 2);
        Assert.Contains("2 items", screen);
        Assert.DoesNotContain("good", screen);

        phone.Do("tap AppBarEditWordList");
        // Removing with nothing selected leaves both items.
        Assert.Contains("2 items", phone.Do("tap AppBarRemoveWordList"));
        phone.Do("click ListView 0");
        phone.Do("click ListView 1");
        Assert.Contains("0 items", phone.Do("tap AppBarRemoveWordList"));
        phone.Do("back");
        Assert.Contains("[2] All study words | 0", phone.WaitFor("All study words | 0"));
    }
}
