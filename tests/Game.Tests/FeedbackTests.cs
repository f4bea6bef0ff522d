/*
 * Drives the feedback form end to end. The fixture builds the popups, the managers the save is
 * read from, and a player log file under a per-instance temporary folder. It then starts a mail
 * API object whose Folder collects received mails as JSON files, and points the form at it. Tests
 * fill in the text, call SendFeedback and pump frames until the form raises MessageResult, then
 * inspect the recorded events, the stored mail or the popups. Dispose stops the API, restores
 * USERPROFILE and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The feedback form mails through the loopback mail API stand-in.
/// </summary>
public class FeedbackTests : IDisposable
{
    /// <summary>
    /// A new GUID per test instance keeps runs from sharing files. The "N" format gives 32 hex
    /// digits without hyphens.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "feedback-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// USERPROFILE is process-wide, so its previous value is kept here for Dispose to restore.
    /// </summary>
    readonly string userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
    readonly MailApi api;
    readonly FeedbackForm form;
    /// <summary>
    /// Names of the events the form raised, in arrival order. Only the handlers connected in the
    /// constructor append to it.
    /// </summary>
    readonly List<string> events = new List<string>();

    public FeedbackTests()
    {
        Host.Reset();
        Host.PersistentDataPath = Path.Combine(folder, "data");
        var globals = ScriptableObject.CreateInstance<GameGlobals>();
        TestScene.Popups(globals);
        Assets.Register("Resources/ScriptableObjects/GameGlobals", globals);
        Assets.Register("Resources/ScriptableObjects/InventoryManager", ScriptableObject.CreateInstance<InventoryManager>());
        Host.Start();

        // The managers the attached save is read from.
        TestScene.SaveSources();

        // The player log the form attaches (Windows path form; %USERPROFILE% points into the temp folder).
        Environment.SetEnvironmentVariable("USERPROFILE", Path.Combine(folder, "home"));
        // The form is expected to attach this file as output_log.txt, with the content written
        // below.
        string log = Environment.ExpandEnvironmentVariables($"%USERPROFILE%\\AppData\\LocalLow\\{Application.companyName}\\{Application.productName}\\output_log.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(log));
        File.WriteAllText(log, "log line");

        api = new MailApi(Path.Combine(folder, "mail"));
        api.Start();
        var go = new GameObject("FeedbackForm");
        form = go.AddComponent<FeedbackForm>();
        form.FeedbackText = new GameObject("Text").AddComponent<TMP_InputField>();
        form.ContactEmail = new GameObject("Email").AddComponent<TMP_InputField>();
        form.MailTo = "dev@example.com";
        form.MailFrom = "Game";
        form.ApiKey = "test-key";
        form.MailApiUrl = api.BaseUrl + "v3/mail/send";
        // foreach gives each iteration its own name variable, so every handler records its own
        // event name.
        foreach (var name in new[] { "EmptyFeedback", "MessageSuccess", "MessageFailure", "MessageResult" })
            go.Connect(name, () => events.Add(name));
        // One frame runs after the wiring, before any test calls SendFeedback.
        Host.Frame();
    }

    public void Dispose()
    {
        api.Stop();
        Environment.SetEnvironmentVariable("USERPROFILE", userProfile);
        // Deleting recursively removes the data, home and mail folders together with their files.
        Directory.Delete(folder, true);
    }

    void Send(string text)
    {
        form.FeedbackText.text = text;
        form.SendFeedback();
        // The result arrives through frame-driven events, so this polls up to 500 times with 10 ms
        // sleeps, about 5 seconds in all, and stops early once MessageResult arrives. If it never
        // arrives, the test fails on the events assert instead of hanging.
        for (int i = 0; i < 500 && !events.Contains("MessageResult"); i++)
        {
            Thread.Sleep(10);
            Host.Frame();
        }
    }

    [Fact]
    public void J35_FeedbackIsMailedWithTheDiagnosticsAndAttachments()
    {
        form.ContactEmail.text = "player@example.com";
        Send("The door sticks.");

        // In every path these tests take, the outcome event comes first and MessageResult follows
        // it.
        Assert.Equal(new[] { "MessageSuccess", "MessageResult" }, events);
        // Single requires exactly one stored mail.
        using var mail = JsonDocument.Parse(File.ReadAllText(Directory.GetFiles(api.Folder).Single()));
        // The body is the value of the first content entry. The typed text comes first, and the
        // diagnostics lines follow it.
        string body = mail.RootElement.GetProperty("content")[0].GetProperty("value").GetString();
        Assert.StartsWith("The door sticks.", body);
        Assert.Contains("Contact Email: player@example.com", body);
        Assert.Contains("Version: 2", body);
        Assert.Contains("ID: " + SystemInfo.deviceUniqueIdentifier, body);
        var attachments = mail.RootElement.GetProperty("attachments").EnumerateArray().ToList();
        // The attachment order is part of the expected format. The log is third, so attachments[2]
        // is the entry decoded below.
        Assert.Equal(new[] { "Settings.txt", "SaveData.txt", "output_log.txt" }, attachments.Select(a => a.GetProperty("filename").GetString()));
        // The content is base64. Decoding it must give back exactly the text written to the log in
        // the constructor.
        Assert.Equal("log line", Encoding.Default.GetString(Convert.FromBase64String(attachments[2].GetProperty("content").GetString())));
    }

    [Fact]
    public void J35_ASelfSignedServerCertificateIsRefused()
    {
        // An ECDSA key and a validity window of one day either side of now make the certificate
        // currently valid. Only its self-signed, untrusted chain sets it apart.
        using var key = ECDsa.Create();
        using X509Certificate2 certificate = new CertificateRequest("CN=api.sendgrid.com", key, HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        using var chain = new X509Chain();
        // The result of Build is ignored. The built chain goes to the callback together with
        // RemoteCertificateChainErrors, and the callback must return false.
        chain.Build(certificate);

        Assert.False(form.MyRemoteCertificateValidationCallback(null, certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
    }

    [Fact]
    public void EmptyFeedbackIsNotSentAndAFailedSendOffersARetry()
    {
        // Whitespace-only text counts as empty: the form raises EmptyFeedback, then MessageResult,
        // and sends nothing.
        Send("  ");
        Assert.Equal(new[] { "EmptyFeedback", "MessageResult" }, events);

        events.Clear();
        // With the API stopped, the next send has to fail.
        api.Stop();
        Send("Hello?");

        Assert.Equal(new[] { "MessageFailure", "MessageResult" }, events);
        // Neither attempt leaves a mail file.
        Assert.Empty(Directory.GetFiles(api.Folder));
        // Single requires exactly one confirmation popup whose title starts with "Failed to send".
        // It must offer Ok and Retry, in that order.
        var popup = UnityEngine.Object.FindObjectsOfType<ConfirmationObject>().Single(c => c.Title.text.StartsWith("Failed to send"));
        Assert.Equal(new[] { "Ok", "Retry" }, popup.ChildButtons.Select(b => b.TitleText));
    }
}
