// Stand-in for the Unity engine's WWW loader and asset bundles.
// WWW reads file:/// URLs and plain paths from disk, and fetches http URLs on a worker thread with
// .NET's HttpClient (which honours the http_proxy setting); progress is the share of bytes received.
// Unity's bundle format can't be built here, so a stand-in bundle is a UTF-8 text file whose first
// line is "<type> <name>":
//   TextAsset <name>   the rest of the file is the text;
//   GameObject <name>  each next line is a child path under the prefab's root, then the component
//                      types on it ("Confirm/btn_ok UIButton");
//   any other type     an art bundle (font, atlas) that holds no asset here.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private byte[] data;
        private string failure;
        private long received;
        private long length = -1;
        private volatile bool done;
        private AssetBundle bundle;

        public WWW(string url)
        {
            if (url.StartsWith("http://", StringComparison.Ordinal) || url.StartsWith("https://", StringComparison.Ordinal))
            {
                Task.Run(() => Fetch(url));
                return;
            }
            try
            {
                data = File.ReadAllBytes(url.StartsWith("file:///", StringComparison.Ordinal) ? url.Substring(8) : url);
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            done = true;
        }

        private async Task Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                        return;
                    }
                    length = response.Content.Headers.ContentLength ?? -1;
                    MemoryStream memory = new MemoryStream();
                    Stream stream = await response.Content.ReadAsStreamAsync();
                    byte[] buffer = new byte[8192];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        memory.Write(buffer, 0, read);
                        Interlocked.Add(ref received, read);
                    }
                    data = memory.ToArray();
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            finally
            {
                done = true;
            }
        }

        public bool isDone { get { return done; } }

        public string error { get { return done ? failure : null; } }

        public byte[] bytes { get { return done ? data : null; } }

        public float progress
        {
            get
            {
                if (done) return 1;
                long total = Interlocked.Read(ref length);
                return total > 0 ? (float)Interlocked.Read(ref received) / total : 0;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && bytes != null) bundle = new AssetBundle(bytes);
                return bundle;
            }
        }

        public void Dispose()
        {
        }
    }

    public class AssetBundle : Object
    {
        private readonly Object asset;

        internal AssetBundle(byte[] bytes)
        {
            string text = Encoding.UTF8.GetString(bytes);
            int end = text.IndexOf('\n');
            if (end < 0) end = text.Length;
            string[] head = text.Substring(0, end).Trim().Split(' ');
            string rest = end < text.Length ? text.Substring(end + 1) : string.Empty;
            if (head[0] == "TextAsset")
            {
                asset = new TextAsset { text = rest };
            }
            else if (head[0] == "GameObject")
            {
                asset = Prefab(rest);
            }
            if (asset != null) asset.name = head[1];
        }

        private static GameObject Prefab(string lines)
        {
            GameObject root = new GameObject();
            foreach (string line in lines.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Transform t = root.transform;
                foreach (string childName in parts[0].Split('/'))
                {
                    Transform child = t.Find(childName);
                    if (child == null)
                    {
                        child = new GameObject(childName).transform;
                        child.parent = t;
                    }
                    t = child;
                }
                for (int i = 1; i < parts.Length; i++)
                {
                    t.gameObject.AddComponent(typeof(AssetBundle).Assembly.GetType(parts[i], true));
                }
            }
            return root;
        }

        /// <summary>The bundle's asset when its name matches, else null.</summary>
        public Object LoadAsset(string name)
        {
            return asset != null && asset.name == name ? asset : null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }
}
