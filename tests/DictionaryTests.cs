/*
 * Drives the app through PhoneSession to cover dictionary management: listing, switching off,
 * reordering, viewing and deleting local dictionaries, downloading from the online catalogue,
 * querying an installed online dictionary and importing a folder. Tests that need seeded
 * dictionaries create the data folder themselves and write the files before the session starts, so
 * the host finds them at launch. Row reads a row index off the printed screen, so a command can
 * target a dictionary by name wherever it currently sits. DownloadFirst expects the catalogue page
 * to be open and ends back on the main page, where the new dictionary can be searched.
 */
using System.Text.RegularExpressions;

namespace Quavefen.Tests;

/// <summary>The dictionary manager, downloads from the catalogue, online dictionaries and importing a folder.</summary>
public class DictionaryTests
{
    /// <summary>
    /// Writes two one-entry dictionaries into dir: Fruit Words with mango and Tool Words with
    /// hammer and an extra type field; callers delete one when a folder should hold a single
    /// dictionary.
    /// </summary>
    private static void MakeDicts(string dir)
    {
        // Creating the folder first lets callers pass a path that does not exist yet, such as
        // LocalState under a new temp folder.
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "fruit.eudb"), "{\"format\":\"eudb 1\",\"id\":501,\"name\":\"Fruit Words\",\"entries\":[{\"word\":\"mango\",\"sections\":[{\"title\":\"Meaning\",\"lines\":[\"n. a sweet tropical fruit\"]}]}]}");
        File.WriteAllText(Path.Combine(dir, "tools.eudb"), "{\"format\":\"eudb 1\",\"id\":502,\"name\":\"Tool Words\",\"type\":7,\"entries\":[{\"word\":\"hammer\",\"sections\":[{\"title\":\"Meaning\",\"lines\":[\"n. a tool for hitting nails\"]}]}]}");
    }

    /// <summary>
    /// Matches the first "[n] name" on the screen and returns n as text, so a line "[2] Tool Words
    /// | ..." gives "2"; name is inserted into the pattern unescaped, and an empty string comes
    /// back when nothing matches.
    /// </summary>
    private static string Row(string screen, string name) => Regex.Match(screen, @"\[(\d+)\] " + name).Groups[1].Value;

    /// <summary>On the catalogue, once loaded: downloads the first dictionary of the category, then goes back to the main page.</summary>
    private static void DownloadFirst(PhoneSession phone, int category, string name)
    {
        // The category list loads on another thread, so this blocks until it is printed before any
        // click.
        phone.WaitFor("[2] Online dictionary");
        phone.Do("click OnlineDictListView " + category);
        phone.Do("click CategoryListItemListView 0");
        phone.Do("tap AppBarDownload");
        Assert.Contains("toast: " + name + " has been downloaded.", phone.WaitFor("has been downloaded"));
        // One back for each page opened since the main page: manager, catalogue, category and
        // dictionary.
        for (var i = 0; i < 4; i++) phone.Do("back");
    }

    [Fact]
    public void ManagerListsHidesSortsShowsInfoAndDeletes()
    {
        // The seeded files must exist under LocalState before launch, so this test makes the
        // folder and hands it to PhoneSession.
        var data = Directory.CreateTempSubdirectory("quavefen-test-").FullName;
        MakeDicts(Path.Combine(data, "LocalState"));
        using var phone = new PhoneSession(data);
        var screen = phone.Do("tap AppBarButton#2");
        // Three rows: the two seeded files plus the built-in English dictionary.
        Assert.Contains("LocalDictListView (ListView) 3 items", screen);
        Assert.Contains("Quavefen English Dictionary | 词条:44", screen);
        Assert.Matches(@"Tool Words \| 词条:1 文件：[\d.]+K \| on", screen);
        Assert.Contains("SpeechDictListView (ListView) 0 items", phone.Do("choose MPivot 1"));
        phone.Do("choose MPivot 0");
        // Row finds Tool Words' current index, and toggling that row's switch turns the dictionary
        // off.
        Assert.Matches(@"Tool Words \| .* \| off", phone.Do("toggle ToggleSwitch#" + Row(phone.Screen, "Tool Words")));

        phone.Do("tap SortAppBarButton");
        // In sort mode, dragging Fruit Words to index 0 shows the confirm button; confirming
        // brings the sort button back.
        Assert.Contains("ConfirmAppBarButton", phone.Do("drag LocalDictListView " + Row(phone.Screen, "Fruit Words") + " 0"));
        Assert.Contains("SortAppBarButton", phone.Do("tap ConfirmAppBarButton"));
        phone.Do("back");
        // On the main page, the switched-off Tool Words no longer answers hammer, while Fruit
        // Words still answers mango.
        Assert.Contains("hammer | Not found here", phone.Do("type WordBox hammer"));
        Assert.Contains("mango | n. a sweet tropical fruit", phone.Do("type WordBox mango"));
        screen = phone.Do("tap AppBarButton#2");
        Assert.Matches(@"\[0\] Fruit Words.*\n.*\[1\] Quavefen English Dictionary.*\n.*\[2\] Tool Words.*\| off", screen);

        screen = phone.Do("click LocalDictListView 1");
        Assert.Contains("DictNameTextBlock (TextBlock) \"Quavefen English Dictionary\"", screen);
        Assert.DoesNotContain("AppBarRemove", screen);
        phone.Do("back");
        Assert.Contains("DictNameTextBlock (TextBlock) \"Fruit Words\"", phone.Do("click LocalDictListView 0"));
        // Removing needs a Yes in the confirm dialog; the list refreshes on another thread, hence
        // WaitFor, and the file must be gone from disk.
        phone.Do("tap AppBarRemove");
        phone.Do("answer Yes");
        Assert.Contains("LocalDictListView (ListView) 2 items", phone.WaitFor("LocalDictListView (ListView) 2 items"));
        Assert.False(File.Exists(Path.Combine(data, "LocalState", "fruit.eudb")));
    }

    [Fact]
    public void CatalogueDownloadWithProgressCancelAndFinish()
    {
        // Offline, the catalogue stops loading, and its search finds nothing.
        using (var offline = new PhoneSession(env: new Dictionary<string, string>(ServiceStandIn.Env) { ["HTTP_PROXY"] = "http://127.0.0.1:9" }))
        {
            offline.Do("tap AppBarButton#2");
            offline.Do("tap DownloadAppBarButton");
            Assert.DoesNotContain("ProgressBar", offline.Do("wait 2000"));
            offline.Do("tap AppBarSearch");
            Assert.DoesNotContain("error:", offline.Do("type SearchBox Idioms"));
        }

        // slowDownloads keeps the download running long enough to see its percentage and cancel it
        // from the downloads pivot.
        using var phone = new PhoneSession(env: new Relay(slowDownloads: true).Env);
        phone.Do("tap AppBarButton#2");
        phone.Do("tap DownloadAppBarButton");
        Assert.Contains("[2] Online dictionary", phone.WaitFor("[2] Online dictionary"));
        phone.Do("tap AppBarSearch");
        Assert.Contains("[0] English Idioms", phone.Do("type SearchBox Idioms"));
        Assert.Contains("OnlineDictListView (ListView) 0 items", phone.Do("type SearchBox Klingon"));
        phone.Do("tap AppBarSearch");
        // Closing search restores the category list, where category 0 shows English Idioms as its
        // item 1.
        Assert.Contains("[1] English Idioms", phone.Do("click OnlineDictListView 0"));

        phone.Do("click CategoryListItemListView 1");
        Assert.Contains("toast: Downloading English Idioms...", phone.Do("tap AppBarDownload"));
        phone.Do("back");
        phone.Do("back");
        phone.Do("choose MPivot 1");
        Assert.Matches(@"\[0\] English Idioms \| Downloading \d+%", phone.WaitFor("Downloading"));
        phone.Do("hold DownloadListView 0");
        // Holding the row opens its menu; entry 0 cancels the download and empties the list.
        Assert.Contains("DownloadListView (ListView) 0 items", phone.Do("menu 0"));
        Assert.False(File.Exists(Path.Combine(phone.DataDir, "LocalState", "102.eudb")));

        // The cancelled dictionary is offered again.
        phone.Do("choose MPivot 0");
        Assert.Contains("[1] English Idioms", phone.Do("click OnlineDictListView 0"));
        phone.Do("back");
        DownloadFirst(phone, 1, "Science Encyclopedia");
        Assert.Contains("[0] gravity | ", phone.Do("type WordBox gravity"));
    }

    [Fact]
    public void InstalledOnlineDictionaryAnswersFromTheService()
    {
        using var phone = new PhoneSession();
        phone.Do("tap AppBarButton#2");
        phone.Do("tap DownloadAppBarButton");
        DownloadFirst(phone, 2, "Online Thesaurus");
        phone.Do("type WordBox good");
        // Result row 1 opens the installed online dictionary; its text arrives later through a
        // script call that fills the page.
        Assert.Contains("Online Thesaurus", phone.Do("click SearchListView 1"));
        Assert.Contains("script: SetInnerHTML(\"online_201\", \"Synonyms: fine, excellent", phone.WaitFor("SetInnerHTML"));
        // A word that only the online dictionary holds is searched online too.
        phone.Do("back");
        // fast is in no local dictionary, so the only row offers an online search, which still
        // reaches the installed service.
        Assert.Contains("[0] fast | Not found here. Search online", phone.Do("type WordBox fast"));
        phone.Do("click SearchListView 0");
        Assert.Contains("script: SetInnerHTML(\"online_201\", \"Synonyms: quick", phone.WaitFor("Synonyms: quick"));
    }

    [Fact]
    public void ImportAddsInPlaceOrCopiesAfterTheOffer()
    {
        // inside lies under the app's LocalState and keeps only Fruit Words; outside is a separate
        // temp folder that keeps only Tool Words.
        var data = Directory.CreateTempSubdirectory("quavefen-test-").FullName;
        var inside = Path.Combine(data, "LocalState", "mine");
        MakeDicts(inside);
        File.Delete(Path.Combine(inside, "tools.eudb"));
        var outside = Directory.CreateTempSubdirectory("quavefen-dicts-").FullName;
        MakeDicts(outside);
        File.Delete(Path.Combine(outside, "fruit.eudb"));
        using var phone = new PhoneSession(data);
        phone.Do("tap AppBarButton#2");
        phone.Do("tap ImportDictAppBarButton");
        Assert.Contains("folder picker: open", phone.Do("answer 0"));
        var screen = phone.Do("pick " + inside);
        Assert.DoesNotContain("dialog:", screen);
        Assert.Contains("Fruit Words", screen);

        phone.Do("tap ImportDictAppBarButton");
        phone.Do("answer 0");
        // A folder outside app storage brings up the copy offer instead of being added in place.
        Assert.Contains("dialog: \"Copy dictionaries\"", phone.Do("pick " + outside));
        screen = phone.Do("answer Yes");
        Assert.Contains("LocalDictListView (ListView) 3 items", screen);
        Assert.Contains("Tool Words", screen);
        // After Yes the file lands directly in LocalState, and the host holds no file open under
        // the outside folder.
        Assert.True(File.Exists(Path.Combine(data, "LocalState", "tools.eudb")));
        Assert.DoesNotContain(phone.OpenFiles(), file => file.StartsWith(outside));
    }
}
