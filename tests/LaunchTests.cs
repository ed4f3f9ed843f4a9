namespace Quavefen.Tests;

/// <summary>The app launches on the phone stand-in, survives suspend and resume, and a relaunch after termination.</summary>
public class LaunchTests
{
    [Fact]
    public void LaunchShowsMainPageWithPivotsAppBarAndSettingsApplied()
    {
        using var phone = new PhoneSession();
        var screen = phone.Screen;
        Assert.Contains("page: MainPage", screen);
        Assert.Contains("MainPivot (Pivot): *search | word books | translate | review", screen);
        Assert.Contains("WordBox (TextBox)", screen);
        Assert.Contains("AppBarHistory (AppBarButton)", screen);
        Assert.Contains("\"settings\" secondary", screen);
        // OnLaunched applies the theme, the rotation lock and the status bar colour from the stored settings.
        Assert.Contains("phone: theme Light, rotation Portrait, status bar #FF647687", screen);
        Assert.Equal(0, phone.End());
    }

    [Fact]
    public void SuspendResumeAndRelaunchAfterTerminationKeepTheAppState()
    {
        using var phone = new PhoneSession();
        phone.Do("type WordBox go");
        Assert.Contains("(suspended)", phone.Do("suspend"));
        var resumed = phone.Do("resume");
        Assert.DoesNotContain("(suspended)", resumed);
        Assert.Contains("WordBox (TextBox) \"go\"", resumed);

        // The settings page is open when the phone suspends and then ends the app.
        Assert.Contains("page: SettingPage", phone.Do("tap AppBarButton#1"));
        phone.Do("suspend");
        phone.End("terminate");

        using var again = new PhoneSession(phone.DataDir);
        Assert.Contains("page: SettingPage", again.Screen);
        Assert.Contains("page: MainPage", again.Do("back"));
    }
}
