/*
 * Sends player feedback as email through SendGrid's web API. SendFeedback refuses empty text or a
 * send while sending is blocked; otherwise SendFeedbackWebAPIV3 builds a JSON request with the
 * text, an optional contact address, the game version and device details, plus the settings, the
 * save data and, when present, the log file as attachments. A coroutine waits for the response,
 * shows a success dialog or a failure dialog with a Retry button, and dispatches result events on
 * this object. Awake also installs a certificate validation callback.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

[DefaultUnityInspector]
public class FeedbackForm : MonoBehaviour {
    [Serializable]
    public struct MailInfo {
        public string email;
        public string name;
    }

    [Serializable]
    public struct MailRequest {
        public MailInfo[] to;
    }

    [Serializable]
    public struct AttachmentInfo {
        public string content;
        public string type;
        public string filename;
    }

    [Serializable]
    public struct ContentInfo {
        public string type;
        public string value;
    }

    /// <summary>
    /// Serialized as the request body in SendFeedbackWebAPIV3. Its lowercase fields match the v3
    /// mail send body: personalizations holding recipients, a sender, subject, content parts and
    /// base64 attachments.
    /// </summary>
    [Serializable]
    public struct SendgridRequest {
        public MailRequest[] personalizations;
        public MailInfo from;
        public string subject;
        public ContentInfo[] content;
        public AttachmentInfo[] attachments;
    }

    /// <summary>
    /// Passed as the x-smtpapi parameter only by the query-string sender SendFeedbackWebAPI.
    /// </summary>
    const string SmptJson = "{\"category\":\"game_email\"}";
    const string FeedbackTitle = "Poni Waifu Sim Feedback";
    /// <summary>
    /// In the shown code this value appears only in the refusal message.
    /// </summary>
    const float WaitDuration = 5f;

    public TMP_InputField FeedbackText;
    public string MailFrom;
    public string MailTo;
    public TMP_InputField ContactEmail;
    [HideInInspector]
    public string ApiKey;
    public string MailApiUrl = "https://api.sendgrid.com/v3/mail/send";

    bool CanSendMessage = true;

    public void Awake()
    {
        // ServicePointManager is static, so this callback applies to every .NET web request in the
        // process that goes through it, not only to this form.
        ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);

        EventSystem.Connect(gameObject, "MessageSuccess", OnMessageSuccess, false);
    }

    void OnMessageSuccess(EventData obj)
    {
    }

    /// <summary>
    /// Sends again straight away, without the empty-text and wait checks in SendFeedback.
    /// </summary>
    void OnRetry() {
        SendFeedbackWebAPIV3();
    }

    public void SendFeedback() {
        // Trimming makes whitespace-only text count as empty. "MessageResult" is still dispatched,
        // so listeners waiting for a result hear one on every path.
        if (string.IsNullOrEmpty(FeedbackText.text.Trim())) { // the message body can not be null
            GameGlobals.SpawnOkConfirmation("The feedback form is empty...");
            EventSystem.DispatchEvent(gameObject, "EmptyFeedback");
            EventSystem.DispatchEvent(gameObject, "MessageResult");
            return;
        }

        if (CanSendMessage == false) {
            GameGlobals.SpawnOkConfirmation("You can only send one message every " + WaitDuration.ToString() +" seconds.");
            EventSystem.DispatchEvent(gameObject, "WaitLonger");
            EventSystem.DispatchEvent(gameObject, "MessageResult");
            return;
        }

        SendFeedbackWebAPIV3();
    }

    /// <summary>
    /// Builds a single URL that carries everything in its query string: recipient, sender, subject,
    /// text, the smtpapi JSON and the credentials. The subject is the escaped feedback text and the
    /// body adds a platform line; new UnityWebRequest with only a URL sends it as a GET.
    /// </summary>
    public void SendFeedbackWebAPI()
    {
        string queryUrl = "https://sendgrid.com/api/mail.send.json?" +
                    "to=" + MailTo + 
                    "&from=" + MailFrom;
        string feedbackBody = FeedbackText.text + "\n\n--------------------------------------------------------------------------\n\n" + 
        "Platform: " + Application.platform.ToString();
        string feedbackSubject = Uri.EscapeDataString(FeedbackText.text);

        string composedMessage = queryUrl + "&subject=" + feedbackSubject;
        string Message = Uri.EscapeDataString(feedbackBody);

        composedMessage = composedMessage + "&text=" + Message
            + "&x-smtpapi=" + SmptJson
            + "&api_user=Username"
            + "&api_key=Password";

        var post = new UnityWebRequest(composedMessage);
        
        StartCoroutine(WaitForRequest(post.SendWebRequest()));
    }

    // Post Messages via SendGrid Web API v3
    public void SendFeedbackWebAPIV3() {
        // A single personalization with a single recipient, MailTo; MailFrom is used as the
        // sender's display name.
        SendgridRequest request;
        request = new SendgridRequest();
        request.personalizations = new MailRequest[1];

        var mailRequest = new MailRequest();
        mailRequest.to = new MailInfo[1];
        mailRequest.to[0].email = MailTo;
        request.personalizations[0] = mailRequest;

        request.from.email = "Unity@";
        request.from.name = MailFrom;
        request.subject = FeedbackTitle;

        request.content = new ContentInfo[1];
        request.content[0].type = "text/plain";
        request.content[0].value = FeedbackText.text + "\n\n--------------------------------------------------------------------------";

        // The contact line is added only when an input field is assigned and its text is not
        // empty.
        if (ContactEmail && !string.IsNullOrEmpty(ContactEmail.text)) {
            request.content[0].value += "\n\nContact Email: " + ContactEmail.text;
        }

        request.content[0].value += "\n\nVersion: " + GameGlobals.CurrentVersion.ToString(CultureInfo.InvariantCulture);

        String platformString = Application.platform.ToString();
        // A pointer size of 4 bytes means the process is running as 32-bit.
        if (IntPtr.Size == 4) {
            platformString += " (32-bit)";
        }

        // Hardware and OS details are appended as blank-line-separated "Label: value" lines after
        // the divider.
        request.content[0].value += "\n\nPlatform: " + platformString + 

                            "\n\nOS: " + SystemInfo.operatingSystem +
                            "\n\nName: " + SystemInfo.deviceName +
                            "\n\nID: " + SystemInfo.deviceUniqueIdentifier +
                            "\n\nModel: " + SystemInfo.deviceModel +
                            "\n\nSystem Memory: " + SystemInfo.systemMemorySize.ToString() +
                            "\n\nGraphics Card: " + SystemInfo.graphicsDeviceName +
                            "\n\nCard Type: " + SystemInfo.graphicsDeviceType.ToString() +
                            "\n\nCard Vendor: " + SystemInfo.graphicsDeviceVendor +
                            "\n\nGraphics Version: " + SystemInfo.graphicsDeviceVersion +
                            "\n\nCard Memory Size: " + SystemInfo.graphicsMemorySize.ToString() +
                            "\n\nShader Level: " + SystemInfo.graphicsShaderLevel;

        var settingsString = SaveGameManager.GetSettingsJson();
        var saveString = SaveGameManager.GetSaveJson();

        // Settings and save data are always attached; the log adds a third attachment only if its
        // file exists and is not empty.
        int attachmentCount = 2;
        // The path is built from %USERPROFILE% with the company and product names; if it does not
        // expand to an existing file, only two attachments are sent.
        string logFilePath = Environment.ExpandEnvironmentVariables(string.Format("%USERPROFILE%\\AppData\\LocalLow\\{0}\\{1}\\output_log.txt", Application.companyName, Application.productName));
        byte[] logBytes = new byte[0];
        if (File.Exists(logFilePath)) {
            using (FileStream fs = File.Open(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader streamReader = new StreamReader(fs)) {
                logBytes = Encoding.Default.GetBytes(streamReader.ReadToEnd());
                // A log that exists but reads as empty does not count, so the array length always
                // matches the entries filled below.
                attachmentCount += logBytes.Length != 0 ? 1 : 0;
            }
        }

        request.attachments = new AttachmentInfo[attachmentCount];

        // Because this is a struct, each array assignment stores a copy, so reusing the variable
        // with new fields leaves earlier entries unchanged.
        AttachmentInfo newAttachment;
        newAttachment.type = "text/plain";

        newAttachment.filename = "Settings.txt";
        byte[] bytes = System.Text.Encoding.Default.GetBytes(settingsString);
        newAttachment.content = Convert.ToBase64String(bytes);
        request.attachments[0] = newAttachment;

        newAttachment.filename = "SaveData.txt";
        bytes = System.Text.Encoding.Default.GetBytes(saveString);
        newAttachment.content = Convert.ToBase64String(bytes);
        request.attachments[1] = newAttachment;

        // Index 2 exists only when the count above was raised to 3, and the same test guards both.
        if (logBytes.Length != 0) {
            newAttachment.filename = "output_log.txt";
            newAttachment.content = Convert.ToBase64String(logBytes);
            request.attachments[2] = newAttachment;
        }

        var json = Json.JsonParser.Serialize(request, false);

        bytes = System.Text.Encoding.Default.GetBytes(json);

        // Post is created with an empty form and its upload handler is then replaced with the raw
        // JSON bytes and a JSON content type.
        var post = UnityWebRequest.Post(MailApiUrl, "");
        post.SetRequestHeader("Authorization", "Bearer " + ApiKey );
        post.SetRequestHeader("crossDomain", "true");
        post.uploadHandler = new UploadHandlerRaw(bytes);
        post.uploadHandler.contentType = "application/json";

        StartCoroutine(WaitForRequest(post.SendWebRequest()));


    }

    IEnumerator WaitForRequest(UnityWebRequestAsyncOperation async) {
        yield return async;

        // Success means neither an HTTP error status nor a network error; "MessageResult" follows
        // in both cases, after the success or failure handling.
        if (!async.webRequest.isHttpError && !async.webRequest.isNetworkError) {
            OnSuccess();
        }
        else {
            OnFailure(async.webRequest.responseCode);
        }

        EventSystem.DispatchEvent(this.gameObject, "MessageResult");
    }

    void OnSuccess() {
        GameGlobals.SpawnOkConfirmation("The message was sent successfully!\nThank you for your feedback!");

        EventSystem.DispatchEvent(gameObject, "MessageSuccess");
        EventSystem.DispatchEvent(gameObject, "ClearForm");
    }

    void OnFailure(long responseCode) {
        // The dialog shows the HTTP response code and gets a Retry button wired to OnRetry.
        GameGlobals.SpawnOkConfirmation("Failed to send message.\n(Response Code: " + responseCode+ ")").AddButton("Retry", OnRetry);

        EventSystem.DispatchEvent(gameObject, "MessageFailure");
    }

    /// <summary>
    /// With no policy errors it returns true. A name mismatch or a missing certificate returns
    /// false at once. Otherwise, for each chain status other than RevocationStatusUnknown, it
    /// rebuilds the chain with online revocation checks over the whole chain and a one-minute fetch
    /// timeout, and it returns false as soon as a rebuild fails.
    /// </summary>
    public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
        bool isOk = true;
        if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None) {
            if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable)) != 0) {
                return false;
            }
            for (int i = 0; i<chain.ChainStatus.Length; i++) {
                if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown) {
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new System.TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid) {
                        isOk = false;
                        break;
                    }
                }
            }
        }
        return isOk;
    }
}
