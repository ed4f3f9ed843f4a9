/*
 * Exercises the settings' licence pivot: paying, activating with an account, typing or scanning a
 * registration code, and settings stored by hand. Licence opens the pivot with the camera aimed at
 * a folder beside this source file, optionally behind a dead proxy; Registered first signs up a
 * fresh account through the sync screen. ReachesCheck runs a command offline and expects the
 * unreachable-server dialog, which shows that the command's code calls the check. Each path is
 * expected to leave the pivot unregistered.
 */
using System.Runtime.CompilerServices;

namespace Quavefen.Tests;

public class LicenceTests
{
    /// <summary>
    /// The exact line the pivot prints while unregistered.
    /// </summary>
    private const string Unlicensed = "textBlockRegStatus (TextBlock) \"Not registered\"";

    /// <summary>The settings' licence pivot; the camera's photo is tests/camera's QR code, and a dead proxy cuts the service off.</summary>
    private static PhoneSession Licence(bool offline = false, string dataDir = null, [CallerFilePath] string here = "")
    {
        // CallerFilePath fills here with this source file's path at compile time, so the camera
        // folder is found regardless of the working directory.
        var env = new Dictionary<string, string>(ServiceStandIn.Env) { ["PHONE_CAMERA_DIR"] = Path.Combine(Path.GetDirectoryName(here), "camera") };
        // Both variables are set so plain and TLS requests alike go through the dead proxy.
        if (offline) env["HTTP_PROXY"] = env["HTTPS_PROXY"] = "http://127.0.0.1:9";
        var phone = new PhoneSession(dataDir, env: env);
        phone.Do("tap AppBarButton#1");
        Assert.Contains(Unlicensed, phone.Do("choose MainPivot 3"));
        return phone;
    }

    /// <summary>The command's code reaches the licence check: offline, the check's no-answer dialog shows.</summary>
    private static void ReachesCheck(string command)
    {
        using var offline = Licence(offline: true);
        offline.Do(command);
        Assert.Contains("Machine code:", offline.WaitFor("Could not reach the licence server"));
    }

    private static PhoneSession Registered()
    {
        var phone = new PhoneSession();
        // A new random address per run keeps sign-ups from colliding with earlier accounts; answer
        // 0 confirms the form.
        foreach (var command in new[] { "choose MainPivot 1", "tap AppBarSync", "tap HyperlinkButton#0", $"type TextBox#0 {Guid.NewGuid():N}@example.com", "type PasswordBox#0 secret1", "answer 0" })
            phone.Do(command);
        phone.WaitFor("toast: Registered.");
        phone.Do("tap AppBarButton#1");
        // Having an account does not license the app by itself.
        Assert.Contains(Unlicensed, phone.Do("choose MainPivot 3"));
        return phone;
    }

    [Fact]
    public void Purchase_ShopAnswersUnpaid()
    {
        using var phone = Registered();
        phone.Do("tap btnRegPay");
        Assert.Contains("Status: unpaid", phone.WaitFor("Status: unpaid"));
        Assert.Contains(Unlicensed, phone.Do("back"));
    }

    [Fact]
    public void ActivateWithAccount_AsksToLogInFirst_ThenIsRefused()
    {
        using (var guest = Licence())
        {
            // Without an account the button only shows a log-in prompt, closed with answer 0.
            Assert.Contains("Please log in to your account first.", guest.Do("tap btnActivateAccount"));
            Assert.Contains(Unlicensed, guest.Do("answer 0"));
        }
        using var phone = Registered();
        phone.Do("tap btnActivateAccount");
        Assert.Contains(Unlicensed, phone.WaitFor("验证失败"));
        Assert.Contains("验证失败", phone.Screen);
    }

    [Fact]
    public void RegistrationCode_TypedIsRefusedQuietly_EnterShowsToast()
    {
        // Typing alone already calls the check, as the offline dialog proves.
        ReachesCheck("type textBoxRegCode qvfn-7k2d-9xpa-4rte");
        using var phone = Licence();
        phone.Do("type textBoxRegCode qvfn-7k2d-9xpa-4rte");
        // Online, a typed invalid code stays silent for a second: no toast and no dialog.
        var quiet = phone.Do("wait 1000");
        Assert.DoesNotContain("toast:", quiet);
        Assert.DoesNotContain("dialog:", quiet);
        phone.Do("key textBoxRegCode Enter");
        Assert.Contains(Unlicensed, phone.WaitFor("toast: The registration code is not valid."));
    }

    [Fact]
    public void Scan_DecodedCodeIsRefused_ScanningGoesOnUntilBack()
    {
        ReachesCheck("tap btnRegScan");
        using var phone = Licence();
        Assert.Contains("page: ZXingPage", phone.Do("tap btnRegScan"));
        var scanning = phone.Do("wait 3000");
        Assert.Contains("PreviewElement (CaptureElement) preview", scanning);
        Assert.DoesNotContain("dialog:", scanning);
        // Each round lets go of its photo.
        Assert.True(phone.OpenFiles().Count(file => file.Contains("photo.jpg")) <= 1);
        // The capture button, tapped while scanning, is ready again after each photo, taken or not.
        for (var i = 0; i < 3; i++)
        {
            Assert.DoesNotContain("error:", phone.Do("tap BtnCapturePhoto"));
            // The trailing newline makes the match the button's whole printed line, with empty
            // text; WaitFor waits for it to return after each capture.
            Assert.Contains("BtnCapturePhoto (Button) \"\"\n", phone.WaitFor("BtnCapturePhoto (Button) \"\"\n"));
        }
        Assert.Contains(Unlicensed, phone.Do("back"));
    }

    [Fact]
    public void LicencePivot_StoredSettingsAloneLicenseNothing()
    {
        var dir = Directory.CreateTempSubdirectory("quavefen-test-").FullName;
        // Settings claiming a licence and a serial code are written before launch; the pivot still
        // shows no licence code.
        File.WriteAllText(Path.Combine(dir, "settings.json"), "{\"MAIN_Licensed\":[\"String\",\"True\"],\"MAIN_SerialCode\":[\"String\",\"QVFN-7K2D-9XPA-4RTE\"]}");
        using var phone = Licence(dataDir: dir);
        Assert.DoesNotContain("textBlockLicenseCode", phone.Screen);
    }
}
