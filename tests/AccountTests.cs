/*
 * Drives the phone app through PhoneSession commands (tap, type, choose, answer, back, wait) and
 * checks the text screen that Do and WaitFor return. Each test makes a new account name with
 * NewName, signs in through the shared helpers, and then reads counts such as "All study words |
 * n" or the "Last sync: " line to confirm the result of a sync. Two PhoneSession objects with one
 * account stand for two phones sharing word lists. A Relay passed as env lets a test inspect or
 * break the traffic; a DataDir passed back in reopens a phone with the state it stored.
 */
using System.Text.RegularExpressions;

namespace Quavefen.Tests;

/// <summary>Register and log in (also with QQ and Weibo), sync the word lists, log out.</summary>
public class AccountTests
{
    private const string Password = "secret1";

    private static string NewName() => Guid.NewGuid().ToString("N")[..10] + "@example.com";

    /// <summary>Taps the star on the word's page: rates an unrated word, unrates a rated one.</summary>
    private static void Star(PhoneSession phone, string word)
    {
        // Expects MainPage to be on screen, because the search box and its results list live in
        // pivot 0.
        phone.Do("choose MainPivot 0");
        phone.Do("type WordBox " + word);
        phone.Do("click SearchListView 0");
        phone.WaitFor("page: WordDetailPage");
        phone.Do("tap AppBar_AddStudyFlag");
        // Returns to MainPage, so callers can carry on from the pivots.
        phone.Do("back");
    }

    /// <summary>Fills the open login dialog (its register form first when asked) and sends it.</summary>
    private static string SignIn(PhoneSession phone, string name, bool register = false, string password = Password)
    {
        // Tapping the dialog's first hyperlink switches it to the register form before the fields
        // are filled.
        if (register) phone.Do("tap HyperlinkButton#0");
        phone.Do("type TextBox#0 " + name);
        phone.Do("type PasswordBox#0 " + password);
        return phone.Do("answer 0");
    }

    /// <summary>Opens the login dialog with the word-book pivot's sync button and signs in.</summary>
    private static string SignInFromWordBooks(PhoneSession phone, string name, bool register = false, string password = Password)
    {
        phone.Do("choose MainPivot 1");
        phone.Do("tap AppBarSync");
        return SignIn(phone, name, register, password);
    }

    /// <summary>
    /// Takes the text from "Last sync: " up to the next double quote; with no match it gives an
    /// empty string, so an absent line also compares as a value.
    /// </summary>
    private static string LastSync(string screen) => Regex.Match(screen, "Last sync: [^\"]+").Value;

    /// <summary>The word-book pivot, shown afresh.</summary>
    private static string WordBooks(PhoneSession phone)
    {
        phone.Do("choose MainPivot 0");
        // The screen from the second choice is returned, after the phone has left pivot 1 and come
        // back to it.
        return phone.Do("choose MainPivot 1");
    }

    [Fact]
    public void RegisterAndLogInFromTheMainPageDialogThenSync()
    {
        var name = NewName();
        var network = new Relay();
        using var phone = new PhoneSession(env: network.Env);
        Star(phone, "go");
        phone.Do("choose MainPivot 1");
        // With both fields empty, the dialog's only command is shown disabled.
        Assert.Contains("commands: [0] log in (disabled)", phone.Do("tap LeftPanel"));
        phone.Do("tap HyperlinkButton#0");
        phone.Do("type PasswordBox#0 " + Password);
        // A password alone is not enough: a name that is not an email keeps register disabled.
        Assert.Contains("commands: [0] register (disabled)", phone.Do("type TextBox#0 not-an-email"));
        phone.Do("type TextBox#0 " + name);
        phone.Do("answer 0");
        phone.WaitFor("toast: Registered.");
        Assert.Contains("Last sync: ", phone.WaitFor("Last sync: "));
        // The password does not cross the network as plain text.
        Assert.DoesNotContain(Password, network.Sent);

        // A second phone with no relay signs in to the same account; the wrong password first
        // gives a toast and keeps the dialog open, so only the password is typed again.
        using var other = new PhoneSession();
        SignInFromWordBooks(other, name, password: "wrong");
        Assert.Contains("dialog:", other.WaitFor("toast: Login failed."));
        other.Do("type PasswordBox#0 " + Password);
        other.Do("answer 0");
        other.WaitFor("toast: Logged in.");
        // The word starred on the first phone arrives with the login sync, giving a count of 1.
        Assert.Contains("[2] All study words | 1", other.WaitFor("All study words | 1"));
    }

    [Fact]
    public void LogInWithQqAndWithWeibo()
    {
        using var phone = new PhoneSession();
        phone.Do("choose MainPivot 1");
        Assert.Contains("Button#0 \"Log in with QQ\"", phone.Do("tap LeftPanel"));
        Assert.Contains("page: LoginOpenIDPage", phone.Do("tap Button#0"));
        Assert.Contains("page: MainPage", phone.WaitFor("toast: Logged in."));
        phone.WaitFor("Last sync: ");
        phone.Do("tap AppBarButton#1");
        Assert.Contains("User:  QQ user ", phone.Do("choose MainPivot 2"));
        // Logs out (answer 0 keeps the lists) and reopens the login dialog from settings to sign
        // in with Weibo instead.
        phone.Do("tap Button#1");
        phone.Do("answer 0");
        phone.Do("tap Button#0");
        Assert.Contains("page: LoginOpenIDPage", phone.Do("tap Button#6"));
        Assert.Contains("User:  Weibo user ", phone.WaitFor("Weibo user"));
    }

    [Fact]
    public void SyncFromTheWordBooksTheStudyListAndSettings()
    {
        var name = NewName();
        using var phone = new PhoneSession();
        phone.Do("choose MainPivot 1");
        // The study list is opened first, so the sync at 834 runs from StudyListPage and 835
        // checks that the phone stays on that page.
        phone.Do("click StudyMainListView 2");
        Assert.Contains("dialog:", phone.Do("tap AppBarSync"));
        SignIn(phone, name, register: true);
        phone.WaitFor("toast: Registered.");
        Star(phone, "go");
        phone.Do("choose MainPivot 1");
        phone.Do("tap AppBarSync");
        phone.WaitFor("toast: Sync finished.");
        phone.Do("click StudyMainListView 2");
        // Another phone adds a word: the study list shows it after its own sync.
        using (var other = new PhoneSession())
        {
            Star(other, "come");
            SignInFromWordBooks(other, name);
            // The other phone's sync merges its "come" with "go" from the account, giving 2.
            other.WaitFor("All study words | 2");
        }
        phone.Do("tap AppBarSync");
        Assert.Contains("page: StudyListPage", phone.WaitFor("toast: Sync finished."));
        Assert.Contains("] come", phone.WaitFor("] come"));
        phone.Do("back");
        phone.Do("tap AppBarButton#1");
        phone.Do("choose MainPivot 2");
        phone.Do("tap Button#0");
        Assert.Contains("page: SettingPage", phone.WaitFor("toast: Sync finished."));

        // A sync whose answer cannot be read ends, so the next one starts.
        phone.End();
        // Reopens the same data with a relay that breaks the answers on the sync path.
        using var broken = new PhoneSession(phone.DataDir, env: new Relay(brokenPath: "/api/v2/sync").Env);
        broken.Do("choose MainPivot 1");
        broken.Do("tap AppBarSync");
        // Polls at most 40 times 250 ms, about 10 seconds, while the progress bar is shown.
        for (var i = 0; i < 40 && broken.Screen.Contains("SyncProgressBar"); i++) broken.Do("wait 250");
        Assert.Contains("toast: Syncing...\n", broken.Do("tap AppBarSync"));
    }

    /// <summary>The phone's stored last sync time is set back 20 minutes between two runs.</summary>
    [Fact]
    public void SyncsByItselfWhenTheLastSyncIsOlderThanTenMinutes()
    {
        var name = NewName();
        string dir, before;
        using (var phone = new PhoneSession())
        {
            dir = phone.DataDir;
            SignInFromWordBooks(phone, name, register: true);
            before = LastSync(phone.WaitFor("Last sync: "));
            Star(phone, "go");
            phone.End();
        }
        var settings = Path.Combine(dir, "settings.json");
        var past = DateTime.Now.AddMinutes(-20).ToFileTime().ToString();
        // The settings store last_sync_time as ["Int64","<digits>"]; the regex keeps the prefix in
        // group 1 and replaces only the digits with the file time of 20 minutes ago.
        File.WriteAllText(settings, Regex.Replace(File.ReadAllText(settings), @"(""last_sync_time"":\[""Int64"","")\d+", "${1}" + past));
        using (var later = new PhoneSession(dir))
        {
            var after = before;
            // Redraws the word books up to 50 times until the Last sync line changes, which proves
            // the automatic sync ran.
            for (var i = 0; i < 50 && after == before; i++) after = LastSync(WordBooks(later));
            Assert.NotEqual(before, after);
            later.End();
            using var again = new PhoneSession(dir);
            again.Do("wait 1000");
            // A third run right after a sync waits 1000 ms and finds the time unchanged, so no
            // sync starts when the last one is recent.
            Assert.Equal(after, LastSync(WordBooks(again)));
        }
    }

    [Fact]
    public void TwoPhonesWithOneAccountEndWithTheSameWordLists()
    {
        var name = NewName();
        using var one = new PhoneSession();
        Star(one, "go");
        one.Do("choose MainPivot 1");
        one.Do("tap RightPanel");
        one.Do("type NameTextBox Travel");
        one.Do("tap SaveAppBarButton");
        SignInFromWordBooks(one, name, register: true);
        one.WaitFor("Last sync: ");

        using var two = new PhoneSession();
        Star(two, "come");
        SignInFromWordBooks(two, name);
        // The second phone's login merges its "come" with "go" and brings down the Travel list,
        // still empty.
        Assert.Contains("[3] Travel | 0", two.WaitFor("All study words | 2"));

        // Starring "go" again unrates it, so after both phones sync, each of them holds 1 word and
        // Travel stays at 0.
        Star(one, "go");
        one.Do("choose MainPivot 1");
        one.Do("tap AppBarSync");
        var first = one.WaitFor("All study words | 1");
        two.Do("tap AppBarSync");
        var second = two.WaitFor("All study words | 1");
        foreach (var line in new[] { "[2] All study words | 1", "[3] Travel | 0" })
        {
            Assert.Contains(line, first);
            Assert.Contains(line, second);
        }
    }

    [Fact]
    public void LogOutFromSettingsKeepingOrClearingTheLocalLists()
    {
        var name = NewName();
        using var phone = new PhoneSession();
        Star(phone, "go");
        phone.Do("tap AppBarButton#1");
        phone.Do("choose MainPivot 2");
        phone.Do("tap Button#1");
        SignIn(phone, name);
        phone.WaitFor("User:  " + name);
        // Answer 0 keeps the local lists (1 word left) and answer 1 clears them (0 left); the
        // phone logs in again after each round.
        foreach (var (answer, left) in new[] { ("0", 1), ("1", 0) })
        {
            Assert.Contains("Keep your word lists", phone.Do("tap Button#1"));
            Assert.Contains("Button#0 \"log in\"", phone.Do("answer " + answer));
            phone.Do("back");
            Assert.Contains("All study words | " + left, WordBooks(phone));
            phone.Do("tap AppBarButton#1");
            phone.Do("tap Button#0");
            SignIn(phone, name);
            phone.WaitFor("User:  " + name);
        }
        phone.Do("back");
        // After the final login the cleared phone has 1 word again, taken from the account by the
        // login sync.
        Assert.Contains("All study words | 1", WordBooks(phone));
    }
}
