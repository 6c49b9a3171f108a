// The Player: a short console host doing Unity's part for the game's first scene. It sets the data
// and persistent folders, platform and network, creates the AppStart object, steps frames, prints
// the update screen's visible labels when they change, clicks the confirm button when a line is read
// from its input, and ends when the update has finished or its input closes.
// Options: --streaming DIR (default src/Assets/StreamingAssets), --persistent DIR (default player-data
// in the temp folder), --platform Android|IPhonePlayer|LinuxPlayer (default Android),
// --network NotReachable|ReachableViaCarrierDataNetwork|ReachableViaLocalAreaNetwork (the default).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Assets.Plugins;
using UnityEngine;

Dictionary<string, string> options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
string Option(string name, string fallback) => options.TryGetValue(name, out string value) ? value : fallback;

Application.streamingAssetsPath = Path.GetFullPath(Option("streaming", "src/Assets/StreamingAssets"));
Application.dataPath = Path.GetDirectoryName(Application.streamingAssetsPath);
Application.persistentDataPath = Path.GetFullPath(Option("persistent", Path.Combine(Path.GetTempPath(), "player-data")));
Directory.CreateDirectory(Application.persistentDataPath);
Application.platform = Enum.Parse<RuntimePlatform>(Option("platform", "Android"));
Application.internetReachability = Enum.Parse<NetworkReachability>(Option("network", "ReachableViaLocalAreaNetwork"));

int lines = 0;
bool inputClosed = false;
new Thread(() =>
{
    while (Console.ReadLine() != null) Interlocked.Increment(ref lines);
    Volatile.Write(ref inputClosed, true);
}) { IsBackground = true }.Start();

new GameObject("AppStart").AddComponent<AppStart>();
Dictionary<UILabel, string> shown = new Dictionary<UILabel, string>();
bool running = true;
while (running)
{
    running = !AppStart.UpdateFinished && !Volatile.Read(ref inputClosed);
    Host.Frame();
    if (UpdateView.Instance.obj != null) Show(UpdateView.Instance.obj.transform);
    GameObject button = UpdateView.Instance.button;
    if (button != null && button.activeInHierarchy && Volatile.Read(ref lines) > 0)
    {
        Interlocked.Decrement(ref lines);
        button.SendMessage("OnClick");
    }
    Thread.Sleep(10);
}
if (Volatile.Read(ref inputClosed)) Host.Send("OnApplicationQuit");

void Show(Transform t)
{
    UILabel label = t.GetComponent<UILabel>();
    if (label != null && !t.gameObject.activeInHierarchy) shown.Remove(label);
    else if (label != null && (!shown.TryGetValue(label, out string text) || text != label.text))
    {
        shown[label] = label.text;
        Console.WriteLine("[" + t.gameObject.name + "] " + label.text);
    }
    for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i));
}
