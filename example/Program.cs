using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The start: does the host's part for the game's scripts (Unity is not on these machines). It loads
/// the assets, builds the scenes (Scene), runs the frames, feeds the player's input from standard
/// input and prints what the game shows.
/// </summary>
public static class Program
{
    static long frames, maxFrames = long.MaxValue;
    static readonly Dictionary<string, string> shown = new Dictionary<string, string>();
    static readonly HashSet<string> mails = new HashSet<string>();
    static MailApi mail;
    static int feedbackResults;

    public static int Main(string[] args)
    {
        var scripts = new List<string>();
        string saveDir = null, mailDir = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--save-dir" && i + 1 < args.Length) saveDir = args[++i];
            else if (args[i] == "--mail-api" && i + 1 < args.Length) mailDir = args[++i];
            else if (args[i] == "--max-frames" && i + 1 < args.Length) maxFrames = long.Parse(args[++i]);
            else scripts.Add(args[i]);
        }
        if (scripts.Count == 0)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- script.yarn [more.yarn] [--save-dir DIR] [--max-frames N] [--mail-api DIR]");
            return 2;
        }
        // Without --save-dir the saves go to a fresh temporary folder, removed at the end.
        string tempDir = saveDir == null ? Path.Combine(Path.GetTempPath(), "dialogue-game-" + Guid.NewGuid().ToString("N")) : null;
        Host.PersistentDataPath = Directory.CreateDirectory(saveDir ?? tempDir).FullName;
        // The player log the feedback form attaches is looked up under %USERPROFILE%.
        Environment.SetEnvironmentVariable("USERPROFILE", Path.Combine(Host.PersistentDataPath, "home"));
        // The feedback form mails to the loopback stand-in, which only listens with --mail-api (else a send fails).
        mail = new MailApi(mailDir != null ? Path.GetFullPath(mailDir) : Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N")));
        if (mailDir != null)
        {
            mail.Start();
            Console.WriteLine($"(mail API stand-in at {mail.BaseUrl}, mails stored in {mail.Folder})");
        }
        try
        {
            return Play(scripts);
        }
        finally
        {
            mail.Stop();
            if (tempDir != null) Directory.Delete(tempDir, true);
        }
    }

    static int Play(List<string> scripts)
    {
        Assets.Folder = Path.Combine(AppContext.BaseDirectory, "Assets");
        // The remote config service's values, read through RemoteSettings.
        Host.RemoteSettingsFile = Path.Combine(AppContext.BaseDirectory, "remote-settings.txt");
        Console.WriteLine($"(remote settings from remote-settings.txt: GameGlobals.RemoteVersion {GameGlobals.RemoteVersion.ToString(System.Globalization.CultureInfo.InvariantCulture)})");

        // The editor's part: the YarnScripts database lists the scripts of its folder, here the game's own
        // (Assets/Yarn/NewGame.yarn, the initial node) and the ones named on the command line.
        var entries = new List<string> { "{\"AssetTag\":\"NewGame\",\"AssetRef\":{\"m_AssetGUID\":\"Yarn/NewGame\"}}" };
        foreach (string path in scripts)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            Assets.Register("Yarn/" + name, new TextAsset(File.ReadAllText(path)) { name = name });
            entries.Add("{\"AssetTag\":\"" + name + "\",\"AssetRef\":{\"m_AssetGUID\":\"Yarn/" + name + "\"}}");
        }
        JsonUtility.FromJsonOverwrite("{\"SerializedAssets\":[" + string.Join(",", entries) + "]}", AssetManager.Instance.YarnScripts);
        Scene.Register(mail.BaseUrl + "v3/mail/send");
        // The player's preloaded assets.
        Assets.Load("Settings", typeof(Settings));
        Host.Start("Boot");
        Object.DontDestroyOnLoad(new GameObject("Player").AddComponent<Player>());
        foreach (string e in new[] { "EmptyFeedback", "WaitLonger", "MessageSuccess", "MessageFailure", "ClearForm", "MessageResult" })
            Scene.Feedback.gameObject.Connect(e, () =>
            {
                Console.WriteLine("  Feedback event: " + e);
                if (e == "MessageResult") feedbackResults++;
            });
        // The camera's OutlinePostProcess reports the size it renders at; GraphicsSettings picks the outline keyword from it.
        Game.GameSession.Connect("ResolutionChanged", d => Console.WriteLine(
            $"  Resolution changed: {((ResolutionEventData)d).PreviousRes} -> {((ResolutionEventData)d).NewRes}, outline keyword {GraphicsSettings.PP_Quality}"));
        // The first room as it shows before its dialogue starts.
        while (frames < maxFrames && frames < 60 * 20 && State()["Room"] == "") Run(1);
        Show();
        while (frames < maxFrames && frames < 60 * 20 && State()["Text"] == "") Run(1);
        Settle(20);
        Show();
        for (string line; frames < maxFrames && (line = Console.ReadLine()) != null;)
        {
            line = line.Trim();
            if (line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "";
            string rest = line.Substring(Math.Min(line.Length, verb.Length)).Trim();
            if (verb == "") Host.PressKey(KeyCode.Space);
            else if (int.TryParse(verb, out int option) && option >= 1 && option <= 9) Host.PressKey(KeyCode.Alpha0 + option);
            else if (verb == "key" && Enum.TryParse(rest, true, out KeyCode key)) Host.PressKey(key);
            else if (verb == "click")
            {
                // A send (or its retry) posts on a background thread: frames run until the form has its result.
                bool send = rest == "SendButton" || rest == "Button_Retry";
                if (send) WriteLog();
                int results = feedbackResults;
                Player.Do(() => Host.Click(Find(rest)), rest);
                for (int i = 0; send && i < 500 && results == feedbackResults && frames < maxFrames; i++)
                {
                    Run(1);
                    Thread.Sleep(10);
                }
                if (send) ShowMail();
            }
            else if (verb == "type" && words.Length == 3) Player.Do(() => Type(Find(words[1]).GetComponentInParent<TMP_InputField>(), words[2]), words[1]);
            else if (verb == "wait" && float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
            {
                Run((int)(seconds * 60));
                Show();
                continue;
            }
            else
            {
                Console.WriteLine("  (not understood: empty line, 1-9, key <KeyCode>, click <name>, type <name> <text>, wait <seconds>)");
                continue;
            }
            Settle(20);
            Show();
        }
        Console.WriteLine(frames >= maxFrames ? $"(stopped after --max-frames {maxFrames})" : $"(end of input after {frames} frames)");
        if (Host.Exceptions.Count == 0) return 0;
        Console.WriteLine($"({Host.Exceptions.Count} exception(s) logged by the game)");
        return 1;
    }

    static void Run(int count)
    {
        for (int i = 0; i < count && frames < maxFrames; i++, frames++) Host.Frame();
    }

    /// <summary>Runs frames until nothing shown changes for half a second and no text is typing, room loading or fade showing (at most the given seconds).</summary>
    static void Settle(float seconds)
    {
        string last = null;
        for (int i = 0, still = 0; i < seconds * 60 && still < 30 && frames < maxFrames; i++)
        {
            Run(1);
            string now = string.Join("\n", State().Values);
            bool busy = !Game.Paused && TextBoxProController.Instance && TextBoxProController.Instance.IsRunning
                || RoomManager.IsRoomBeingLoaded || FadeController.Instance && FadeController.Instance.GetComponent<Image>().enabled;
            still = now == last && !busy ? still + 1 : 0;
            last = now;
        }
    }

    /// <summary>Prints the parts of the screen that changed since the last time.</summary>
    static void Show()
    {
        foreach (var part in State())
        {
            if ((shown.TryGetValue(part.Key, out string old) ? old : "") == part.Value) continue;
            shown[part.Key] = part.Value;
            Console.WriteLine($"  {part.Key}: {(part.Value == "" ? "-" : part.Value.Replace("\n", " / "))}");
        }
    }

    /// <summary>What the game shows: the dialogue box (its visible characters), the speaker, the room, the characters, the music, the speaker's voice, the HUD, the options, the open menus (and their item slots), the Bits and held item, the feedback form and popups.</summary>
    static Dictionary<string, string> State()
    {
        var state = new Dictionary<string, string>();
        TextBoxProController box = TextBoxProController.Instance;
        bool on = box && box.gameObject.activeInHierarchy;
        state["Text"] = on ? Visible(box.TextComp) : "";
        GameObject name = GameObject.Find("NameText");
        state["Speaker"] = on && name ? name.GetComponent<TMP_Text>().GetParsedText() : "";
        state["Room"] = RoomLoader.CurrentRoom ? $"{RoomLoader.CurrentRoom.name} ({WorldManager.Instance.CurrentTime})" : "";
        // The main camera's post-processing: its lighting colour and blur.
        OutlinePostProcess post = Camera.main ? Camera.main.GetComponent<OutlinePostProcess>() : null;
        state["Camera"] = post ? $"lighting #{ColorUtility.ToHtmlStringRGBA(post.LightingColor)}, blur {post.BlurSpread:0.##}" : "";
        state["Characters"] = string.Join(", ", Settings.CharacterList.Select(c => c.ActiveNode)
            .Where(n => n != null && n.CharacterInstance && n.CharacterInstance.activeInHierarchy).Select(n => $"{n.YarnInitials} on {n.NodeName} ({n.CurrentPose})"));
        var sources = Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).ToLookup(a => a.name == "Spawned Sound (Clone)");
        state["Music"] = string.Join(", ", sources[false].Select(a => a.clip.name));
        PlaySoundOnEvent voice = Object.FindObjectOfType<PlaySoundOnEvent>();
        state["Voice"] = voice && voice.SoundClip ? $"{voice.SoundClip.name} blips at pitch {voice.Pitch} ± {voice.PitchVariation}" : "";
        GameCanvasFadeController hud = Object.FindObjectOfType<GameCanvasFadeController>();
        CanvasGroup group = hud ? hud.FadeGroup : null;
        state["HUD"] = !group ? "" : !group.gameObject.activeInHierarchy ? "hidden"
            : group.alpha < 1 ? $"fading {(hud.FadingIn ? "in" : "out")} (alpha {group.alpha:0.0})"
            : "shown" + (hud.ToggledUI.activeInHierarchy ? ", with the map and backpack" : "");
        OptionPicker picker = Object.FindObjectOfType<OptionPicker>();
        var options = picker ? picker.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<TMP_Text>().GetParsedText()).ToList() : new List<string>();
        state["Options"] = string.Join("  ", options.Select((o, i) => $"{i + 1}) {o}"));
        state["Menu"] = string.Join(" | ", Object.FindObjectsOfType<UILayerObject>()
            .Select(l => l.name + ": " + string.Join(" ", l.GetComponentsInChildren<Button>().Select(Label))));
        state["Bits"] = VariableStorage.TryGetVariable("$Bits", out Yarn.Value bits) ? bits.AsString : "";
        state["Held"] = InventoryManager.SelectedObject ? InventoryManager.SelectedObject.name : "";
        FeedbackForm form = Scene.Feedback;
        state["Feedback"] = form && form.isActiveAndEnabled ? $"text \"{form.FeedbackText.text}\", contact \"{form.ContactEmail.text}\"" : "";
        state["Popup"] = string.Join(" | ", Object.FindObjectsOfType<ConfirmationObject>()
            .Select(c => c.Title.text + " " + string.Join(" ", c.GetComponentsInChildren<Button>().Select(b => "[" + b.name + "]"))));
        return state;
    }

    /// <summary>The host's part of the player log: Unity writes it where the feedback form looks for it.</summary>
    static void WriteLog()
    {
        string path = Environment.ExpandEnvironmentVariables($"%USERPROFILE%\\AppData\\LocalLow\\{Application.companyName}\\{Application.productName}\\output_log.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, Host.Logs);
    }

    /// <summary>Prints the mails the stand-in stored since the last time: recipient, body and attachments.</summary>
    static void ShowMail()
    {
        if (!Directory.Exists(mail.Folder)) return;
        string[] files = Directory.GetFiles(mail.Folder).Order().Where(mails.Add).ToArray();
        if (files.Length == 0) Console.WriteLine("  (no mail stored)");
        foreach (string file in files)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
            JsonElement m = doc.RootElement;
            Console.WriteLine($"  Mail stored: {file}");
            Console.WriteLine($"    to {m.GetProperty("personalizations")[0].GetProperty("to")[0].GetProperty("email")}");
            Console.WriteLine("    body: " + m.GetProperty("content")[0].GetProperty("value").GetString().Replace("\n\n", " / "));
            Console.WriteLine("    attachments: " + string.Join(", ", m.GetProperty("attachments").EnumerateArray()
                .Select(a => $"{a.GetProperty("filename")} ({Convert.FromBase64String(a.GetProperty("content").GetString() ?? "").Length} bytes)")));
        }
    }

    static string Label(Button b) => b.GetComponent<InventoryObjectUI>() is InventoryObjectUI slot
        ? $"[{slot.transform.parent.name}/{b.name} \"{slot.ItemInfo.Name} x{slot.StackCount.text}\"{(b.interactable ? "" : " disabled")}]"
        : $"[{b.name} \"{string.Join(" ", b.GetComponentsInChildren<TMP_Text>().Select(t => t.GetParsedText()).Where(t => t != "").Distinct())}\"]";

    /// <summary>The characters of the shown page up to maxVisibleCharacters.</summary>
    static string Visible(TMP_Text text)
    {
        string parsed = text.GetParsedText();
        TMP_TextInfo info = text.textInfo;
        if (parsed.Length == 0 || info.pageCount == 0) return "";
        int page = Math.Clamp(text.pageToDisplay, 1, info.pageCount) - 1;
        int first = info.pageInfo[page].firstCharacterIndex;
        int last = Math.Min(info.pageInfo[page].lastCharacterIndex, text.maxVisibleCharacters - 1);
        string visible = last < first ? "" : parsed.Substring(first, last - first + 1);
        return info.pageCount > 1 ? $"{visible}  (page {page + 1}/{info.pageCount})" : visible;
    }

    /// <summary>An active object by name (or "parent/name"), else the one showing that text; the newest (topmost) first.</summary>
    static GameObject Find(string name)
        => Object.FindObjectsOfType<GameObject>().Reverse().FirstOrDefault(g => g.name == name || g.transform.parent != null && g.transform.parent.name + "/" + g.name == name)
           ?? Object.FindObjectsOfType<TMP_Text>().Reverse().FirstOrDefault(t => t.GetParsedText() == name)?.gameObject;

    static void Type(TMP_InputField field, string text)
    {
        if (field) Host.Type(field.gameObject, text);
        else Console.WriteLine("  (that is no input field)");
    }

    /// <summary>Delivers the player's pointer and typing during a frame, as the engine's input module does.</summary>
    [DefaultExecutionOrder(-2000)]
    sealed class Player : MonoBehaviour
    {
        static System.Action pending;

        public static void Do(System.Action action, string name)
        {
            pending = () =>
            {
                if (Find(name)) action();
                else Console.WriteLine($"  (nothing named \"{name}\" is shown)");
            };
        }

        void Update()
        {
            System.Action action = pending;
            pending = null;
            action?.Invoke();
        }
    }
}
