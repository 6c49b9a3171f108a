/*
 * Runs the startup update check for a Unity client: it finds the installed and bundled version
 * files, shows an update screen, fetches the server version file and brings local assets up to
 * date with zip patches applied one asset version at a time. ClientStart runs first and fills the
 * static version fields. It loads the font, atlas, language and view bundles and then starts
 * CheckAssetsUpdate on the AppStart component. CheckAssetsUpdate downloads patches on a background
 * thread and polls the shared isUpdate flag each frame. The static NetWorkState value links these
 * coroutines to the update view's button handler, which can also download and open a new client
 * package.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Security.Cryptography;
using UnityEngine;


namespace Assets.Plugins
{
    public class ClientUpdate
    {
        /// <summary>
        /// When set to a non-empty value, CheckAssetsUpdate uses it in place of the asset version
        /// read from the server version file.
        /// </summary>
        public static string ServerAssetVersionForTest;
        private static string updatePatchUrl;
        private static string localPatchUrl;
        /// <summary>
        /// True while a background download started by UpdateAsset or UpdateApk is running; the
        /// finish callbacks clear it, which ends the polling loops.
        /// </summary>
        private static bool isUpdate;
        /// <summary>
        /// URL form of the persistent folder, used when a WWW request must read a file stored
        /// there; persistentPath below is the plain file-system form.
        /// </summary>
        public readonly static string persistentDataPath = "file:///" + Application.persistentDataPath + "/";
        private static string persistentPath;
        public readonly static string assetListFileName = "AssetsList.assetbundle".ToLower();
        public readonly static string loaclAssetVersionFile = "AssetsList.txt".ToLower();
        public readonly static string versionFileName = "Version.assetbundle".ToLower();
        public readonly static string versionTestFileName = "VersionTest.assetbundle".ToLower(); 
        public readonly static string fontAssetFileName = "Font/LabelFont.assetbundle".ToLower();
        public readonly static string commonAssetFileName = "UI/Atlas/Common/Atlas/common_Atlas.assetbundle".ToLower();
        public readonly static string language = "Xml/zh.assetbundle".ToLower();
        public readonly static string fileExtension = ".assetbundle";
        private static string _localApkPath;
        private static string _openURL;
        private static string _serverApkName;
        private static string _apkVersion;
        private static bool _apkDownloaded;

        /// <summary>
        /// Set by ClientStart from whether an updatetest.xml file exists two folders above the
        /// persistent data path; it switches to the VersionTest bundle and the "versiontest" asset
        /// name.
        /// </summary>
        private static bool isVersionTest;
        /// <summary>
        /// Both collections are only cleared in this class, at the start and end of each
        /// CheckAssetsUpdate pass.
        /// </summary>
        private static readonly Dictionary<string, AssetFileDes> currentAssetFiles = new Dictionary<string, AssetFileDes>();
        public static List<AssetFileDes> downLoadList = new List<AssetFileDes>();
        /// <summary>
        /// updateInit turns true once local and bundled versions have been compared in ClientStart;
        /// updateFinish turns true when CheckAssetsUpdate hands control to the finish callback.
        /// </summary>
        public static bool updateInit = false;
        public static bool updateFinish = false;

        /// <summary>
        /// Platform folder name used in server paths: "IOS" on iPhone players and "Android"
        /// everywhere else, including editors and Windows builds.
        /// </summary>
        private static string root
        {
            get
            {
                string hall = string.Empty;
                //正式版切换出增加平台选择
                if (AppStart.RunMode == SdkRunMode.RunModeKr)
                {
                    hall = GameUrlConst.KoreaPlatformUnite;
                }
                else if (AppStart.RunMode == SdkRunMode.RunModeKakao)
                {
                    hall = GameUrlConst.KoreaPlatformKakao;
                }

                if (Application.platform == RuntimePlatform.Android)
                {
                    return "Android";
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return "IOS";
                }
                else
                    return "Android";

            }
        }

        private static ThreadDownloadPoint threadDownload;

        /// <summary>
        /// Base location of the assets shipped inside the build; GetLocalAssetBundlePath falls back
        /// to it when no updated copy exists in persistent storage.
        /// </summary>
        public static string dataPathURL
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return Application.streamingAssetsPath + "/";
                }
                else
                {
                    return "file:///" + Application.streamingAssetsPath + "/";
                }
            }
        }

        /// <summary>
        /// Root of the patch and version-file server, chosen by platform; mobile players take the
        /// final branch.
        /// </summary>
        public static string serverURL
        {
            get
            {
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    return "http://203.0.113.10/download/apollo/Windows/";
                }
                else if (Application.platform == RuntimePlatform.WindowsEditor)
                {   
                    return "http://203.0.113.10/download/apollo/Android/";
                }
                else if (Application.platform == RuntimePlatform.OSXEditor)
                {
                    return "http://203.0.113.10/download/apollo/Ios/";
                }
                else
                {
                    return "http://res-cdn.example/";
                }
            }
        }

        /// <summary>
        /// Page opened when the player must fetch a new client; outside the Windows and Tw cases it
        /// prefers the address read from the server version file (set in CheckAssetsUpdate) and
        /// uses a fixed default until then.
        /// </summary>
        public static string OpenURL
        {
            get
            {
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    return "http://203.0.113.10/download/apollo";
                }
                else if (Application.platform == RuntimePlatform.WindowsEditor)
                {
                    return "http://203.0.113.10/download/apollo";
                }
                else if (AppStart.RunMode == SdkRunMode.RunModeTw)
                {
                    return "http://download.example/code/game/download?cid=28&gid=GAME_ID";
                }
                else
                {
                    if (_openURL != null)
                    {
                        return _openURL;
                    }
                    else
                    {
                        return "http://client-cdn.example/apollo";
                    }
                }
            }
        }

        /// <summary>
        /// Local values come from the version bundle in persistent storage, streaming values from
        /// the one shipped in the build; each starts empty and stays empty if its file is missing
        /// or unreadable.
        /// </summary>
        public static string localApkVersion = string.Empty;
        public static string localAssetVersion = string.Empty;
        public static string streamingApkVersion = string.Empty;
        public static string streamingAssetVersion = string.Empty;

        /// <summary>
        /// Coroutine that must run before CheckAssetsUpdate, since it fills the version fields and
        /// opens the UpdateView that CheckAssetsUpdate drives. With init false it also keeps
        /// gameObject across scene loads and builds the UIRoot under it. A missing font, atlas,
        /// language or view bundle ends it early, so neither the check nor the callback runs.
        /// </summary>
        public static IEnumerator ClientStart(GameObject gameObject, UpdateFinish call, bool init = false)
        {
            // Screen sleep is turned off so a long download is not cut off by the device locking.
            isVersionTest = System.IO.File.Exists(UnityEngine.Application.persistentDataPath + "/../../updatetest.xml");
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            persistentPath = Application.persistentDataPath;
            IOSSdk.Log("client start" + isVersionTest + " _ " + persistentPath);
            if (!init)
            {
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
                string rootpath = GetLocalAssetBundlePath("UIRoot/UIRoot.assetbundle");
                IOSSdk.Log("load: " + rootpath);
                WWW rootLoader = new WWW(rootpath);
                yield return rootLoader;

                if (rootLoader.error != null)
                {
                    Debug.LogError("获取本地UIRoot文件失败");
                    IOSSdk.Log("获取本地UIRoot文件失败：" + rootLoader.error);
                    rootLoader.Dispose();
                }
                else
                {
                    IOSSdk.Log("加载UIRoot");
                    // The UIRoot prefab is instantiated under gameObject and renamed, because the
                    // update view is later attached at "UIRoot/viewtree" under that same object.
                    GameObject uiroot = rootLoader.assetBundle.LoadAsset("uiroot") as GameObject;
                    if (uiroot != null)
                    {
                        GameObject obj = AddChild(gameObject, uiroot);

                        obj.name = "UIRoot";
                    }
                    rootLoader.assetBundle.Unload(true);
                    rootLoader.Dispose();
                }
            }

            // Reads the version stored in persistent storage, which reflects the last patch
            // applied; only the first two lines (client version, asset version) are taken.
            DirectoryInfo storeDir = new DirectoryInfo(Application.persistentDataPath + @"/");
            if (storeDir.Exists)
            {
                string vFileName = (isVersionTest) ? versionTestFileName : versionFileName;
                FileInfo versionfile = new FileInfo(Application.persistentDataPath + @"/" + vFileName);
                if (versionfile.Exists)
                {
                    string localVersionPath = GetLocalAssetBundlePath(vFileName);
                    WWW versionAsset = new WWW(localVersionPath);
                    yield return versionAsset;
                    if (versionAsset.error != null)
                    {
                        Debug.LogError("获取本地版本文件失败");
                        versionAsset.Dispose();
                    }
                    else
                    {
                        TextAsset localTxt = versionAsset.assetBundle.LoadAsset((isVersionTest) ? "versiontest" : "version") as TextAsset;
                        string[] localVers = GetVersionString(localTxt.text);
                        if (localVers.Length >= 2)
                        {
                            localApkVersion = localVers[0];
                            localAssetVersion = localVers[1];
                        }
                        localTxt = null;
                        versionAsset.assetBundle.Unload(true);
                        versionAsset.Dispose();
                    }
                }
            }
            // The bundled version file is always read from the build and always under the
            // "version" name, even in test mode.
            string streamingVersionPath = dataPathURL + versionFileName;
            IOSSdk.Log("streamingVersionPath：" + streamingVersionPath);
            WWW apkVersionAsset = new WWW(streamingVersionPath);
            yield return apkVersionAsset;
            if (apkVersionAsset.error != null)
            {
                Debug.LogError("获取APK版本文件失败");
                IOSSdk.Log("获取APK版本文件失败");
                apkVersionAsset.Dispose();
            }
            else
            {
                TextAsset streamTxt = apkVersionAsset.assetBundle.LoadAsset("version") as TextAsset;
                if (streamTxt != null)
                {
                    string[] streamVer = GetVersionString(streamTxt.text);
                    if (streamVer.Length >= 2)
                    {
                        streamingApkVersion = streamVer[0];
                        streamingAssetVersion = streamVer[1];
                        if (streamingApkVersion == null)
                        {
                            streamingApkVersion = string.Empty;
                        }
                        if (streamingAssetVersion == null)
                        {
                            streamingAssetVersion = string.Empty;
                        }
                    }
                    streamTxt = null;
                }
                apkVersionAsset.assetBundle.Unload(true);
                apkVersionAsset.Dispose();
                if (string.Compare(streamingApkVersion, localApkVersion, StringComparison.Ordinal) > 0)
                {
                    //删除本地asset文件
                    if (storeDir.Exists)
                    {
                        foreach (DirectoryInfo dir in storeDir.GetDirectories())
                        {
                            dir.Delete(true);
                        }
                        foreach (FileInfo file in storeDir.GetFiles())
                        {
                            file.Delete();
                        }
                    }
                    localApkVersion = streamingApkVersion;
                    localAssetVersion = streamingAssetVersion;
                }
            }
            // From here on the bundles are resolved by GetLocalAssetBundlePath, so after the wipe
            // above they come from the build.
            updateInit = true;
            string fontPath = GetLocalAssetBundlePath(fontAssetFileName);
            WWW fontAsset = new WWW(fontPath);
            Debug.Log("获取本地字体文件");
            IOSSdk.Log("获取本地字体文件");
            yield return fontAsset;
            if (fontAsset.error != null)
            {
                Debug.LogError("获取本地字体文件失败");
                IOSSdk.Log("获取本地字体文件失败");
                fontAsset.Dispose();
                yield break;
            }
            // The font and common atlas bundles stay loaded until the update view has been
            // instantiated, and are released with Unload(false) afterwards, which keeps objects
            // already loaded from them.
            AssetBundle font = fontAsset.assetBundle;

            //获取通用图集
            string commonPath = GetLocalAssetBundlePath(commonAssetFileName);
            WWW commonAsset = new WWW(commonPath);
            yield return commonAsset;
            if (commonAsset.error != null)
            {
                Debug.LogError("获取本地common图集失败");
                IOSSdk.Log("获取本地common图集失败");
                commonAsset.Dispose();
                yield break;
            }
            AssetBundle common = commonAsset.assetBundle;

            //获取本地语言文件
            string languagePath = GetLocalAssetBundlePath(language);
            WWW languageAsset = new WWW(languagePath);
            yield return languageAsset;
            if (languageAsset.error != null)
            {
                Debug.LogError("获取语言文件失败:" + languagePath);
                IOSSdk.Log("获取语言文件失败:" + languagePath);
                languageAsset.Dispose();
                yield break;
            }

            // LanguageManager must be set up here, before any GetWord call made by CheckNetwork or
            // CheckAssetsUpdate.
            TextAsset words = languageAsset.assetBundle.LoadAsset("zh") as TextAsset;
            if (words != null)
            {
                com.game.manager.LanguageManager.SetUp(words.text);
            }
            languageAsset.assetBundle.Unload(true);
            languageAsset.Dispose();
            //获取更新界面
            UpdateView view = UpdateView.Instance;
            string updateViewPath = GetLocalAssetBundlePath(view.url);
            IOSSdk.Log("加载界面：" + updateViewPath);
            WWW updateView = new WWW(updateViewPath);
            yield return updateView;
            if (updateView.error != null)
            {
                Debug.LogError("获取本地加载文件View失败");
                IOSSdk.Log("获取本地加载文件View失败");
                updateView.Dispose();
                yield break;
            }
            //打开界面
            IOSSdk.Log("openView 打开加载界面");

            // viewTree may be null; the view is then attached at the scene root, and the failure
            // is only logged.
            Transform viewTree = gameObject.transform.Find("UIRoot/viewtree");
            if (viewTree == null)
            {
                IOSSdk.Log("Get UIRoot/viewtree == null");
            }
            GameObject viewPrefab = updateView.assetBundle.LoadAsset("updateview") as GameObject;
            view.openView(viewPrefab);
            view.obj.transform.parent = viewTree;
            view.obj.transform.localPosition = new Vector3(0, 0, 0);
            view.obj.transform.localRotation = Quaternion.identity;
            view.obj.transform.localScale = Vector3.one;

            // Unload(false) frees the bundle but leaves the instantiated view and its assets
            // alive.
            updateView.assetBundle.Unload(false);
            yield return 0;
            IOSSdk.Log("view ok");
            commonAsset.assetBundle.Unload(false);
            fontAsset.assetBundle.Unload(false);

            commonAsset.Dispose();
            fontAsset.Dispose();
            // Blocks until the device reports some network reachability, then stores gameObject so
            // later passes of CheckAssetsUpdate can restart themselves on the same AppStart
            // component.
            yield return CheckNetwork(view);
            _gameObject = gameObject;
            IOSSdk.Log("检测更新CheckAssetsUpdate");
            gameObject.GetComponent<AppStart>().StartCoroutine(CheckAssetsUpdate(call, view));

        }

        /// <summary>
        /// Shared flow state: 1 while waiting for any network, 2 while waiting for the player to
        /// accept a download over carrier data, 3 when downloading may go on, and 0 when a new
        /// client is required and the button handles it.
        /// </summary>
        private static int NetWorkState = 1;
        /// <summary>
        /// Runs only while NetWorkState is 1, showing the no-network text each frame until
        /// reachability changes; the yielded number is not a delay, so the loop polls once per
        /// frame.
        /// </summary>
        private static IEnumerator CheckNetwork(UpdateView view)
        {
            while (NetWorkState == 1)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    view.SetInfo(com.game.manager.LanguageManager.GetWord("UpdateView.NetFail"));                    
                    yield return 3;
                }
                else
                {
                    NetWorkState = 2;
                }
            }
        }
        /// <summary>
        /// Set when the server asset version is more than one step ahead of the local one, so
        /// another CheckAssetsUpdate pass must follow the current patch.
        /// </summary>
        private static bool _needUpdateMore = false;

        /// <summary>
        /// One update pass: fetch the server version file, decide between a new client and an asset
        /// patch, download and unpack at most one patch, then either start another pass or call the
        /// finish callback. The callback also runs when the server cannot be reached or its file
        /// cannot be read, with updateFinish set. It does not run when a new client is required or
        /// the version file cannot be saved.
        /// </summary>
        private static IEnumerator CheckAssetsUpdate(UpdateFinish call, UpdateView view)
        {
            IOSSdk.Log("开始检查更新--------------");
            
            currentAssetFiles.Clear();
            downLoadList.Clear();

            DirectoryInfo storeDir = new DirectoryInfo(Application.persistentDataPath + @"/");
            // Same bundled-versus-local check as ClientStart, but it wipes storage only if a local
            // client version was recorded. It keeps a local asset version that is already set.
            if (string.Compare(streamingApkVersion, localApkVersion, StringComparison.Ordinal) > 0)
            {
                if (storeDir.Exists && localApkVersion != string.Empty)
                {
                    foreach (DirectoryInfo dir in storeDir.GetDirectories())
                    {
                        dir.Delete(true);
                    }
                    foreach (FileInfo file in storeDir.GetFiles())
                    {
                        file.Delete();
                    }
                }
                localApkVersion = streamingApkVersion;
                if (string.IsNullOrEmpty(localAssetVersion))
                {
                    localAssetVersion = streamingAssetVersion;
                }
            }

            AppStart.ClientAssetVersion = localAssetVersion;
            AppStart.ClientApkVersion = streamingApkVersion;
            // The view's button is wired here so its clicks reach OnButtonClick, which reads
            // NetWorkState.
            UIButton button = view.button.GetComponent<UIButton>();
            button.onClickDelegate = OnButtonClick;
            yield return CheckNetwork(view);

            // On carrier data the state goes to 2 so the patch download below waits for the
            // player's confirmation; any other connection goes straight to 3.
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                NetWorkState = 2;
                view.SetInfo(com.game.manager.LanguageManager.GetWord("UpdateView.NetTip"));
            }
            else
            {
                NetWorkState = 3;
            }
            // The random query value makes each request for the version file a new URL, so a
            // cached copy is not returned.
            int randNo = UnityEngine.Random.Range(1, 999999999);
            string serverVersionPath;
            if (isVersionTest)
            {
                serverVersionPath = serverURL + GetVersionName(versionTestFileName, null) + "?t" + randNo;
            }
            else
            {
                serverVersionPath = serverURL + GetVersionName(versionFileName, null) + "?t=" + randNo;
            }
        
            Debug.Log("serverVersionPath:" + serverVersionPath);
            IOSSdk.Log("serverVersionPath:" + serverVersionPath);
            WWW serverversionAsset = new WWW(serverVersionPath);
            string serverApkVersion = string.Empty;
            string serverAssetVersion = string.Empty;
            view.SetLasetVersion(com.game.manager.LanguageManager.GetWord("UpdateView.Updateing"), false);
            yield return serverversionAsset;

            // Without the server file the client continues with what it has: the view shows the
            // failure text and the finish callback still runs.
            if (serverversionAsset.error != null)
            {
                Debug.LogError("服务器访问失败");
                IOSSdk.Log("服务器访问失败");
                serverversionAsset.Dispose();
                view.SetLasetVersion(string.Empty, false);
                view.SetInfo(com.game.manager.LanguageManager.GetWord("UpdateView.ServerFail"));
                updateFinish = true;
                if (call != null)
                {
                    AppStart.UpdateFinished = true;
                    call();
                }
                yield break;
            }
            TextAsset serverTxt = serverversionAsset.assetBundle.LoadAsset((isVersionTest) ? "versiontest" : "version") as TextAsset;
            if (serverTxt != null)
            {
                string[] serverVers = GetVersionString(serverTxt.text);
                if (serverVers.Length >= 2)
                {
                    serverApkVersion = serverVers[0];
                    serverAssetVersion = serverVers[1];
                    AppStart.ServerAssetVersion = serverAssetVersion;
                    AppStart.ServerApkVersion = serverApkVersion;

                    // Optional third line is the client download address and optional fourth line
                    // the client package name. A name that would resolve outside the persistent
                    // folder is dropped, which makes the button open the download page instead of
                    // fetching the package.
                    if (serverVers.Length >= 3)
                    {
                        _openURL = serverVers[2];
                    }
                    if (serverVers.Length >= 4)
                    {
                        _serverApkName = serverVers[3];
                        if (_serverApkName != null && !IsInsideFolder(Application.persistentDataPath, _serverApkName))
                        {
                            _serverApkName = null;
                        }
                        _localApkPath = Application.persistentDataPath + @"/" + _serverApkName;
                    }
                }
            }
            else
            {
                Debug.LogError("服务端版本文件解析错误");
                updateFinish = true;
                if (call != null)
                {
                    AppStart.UpdateFinished = true;
                    call();
                }
                yield break;
            }
            view.SetLasetVersion(serverAssetVersion, true);
            bool apkVersionOk = true;
            Debug.Log("serverApkVersion:" + serverApkVersion + " streamingApkVersion:" + streamingApkVersion);
            IOSSdk.Log("serverApkVersion:" + serverApkVersion + " streamingApkVersion:" + streamingApkVersion);
            // A newer server client version on Android or iOS stops the pass: the view asks for a
            // new client, NetWorkState 0 routes the button to OnButtonClick's client branch, and
            // the callback is not called. On other platforms only patching is skipped.
            if (String.Compare(serverApkVersion, streamingApkVersion, StringComparison.Ordinal) > 0)
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    view.SetNewApkVersion();
                    NetWorkState = 0;
                    view.SetConfirmVisible(true);
                    serverversionAsset.assetBundle.Unload(true);
                    yield break;
                }
                apkVersionOk = false;
            }

            if (!string.IsNullOrEmpty(ServerAssetVersionForTest))
            {
                serverAssetVersion = ServerAssetVersionForTest;
            }
            int versionCompare = String.Compare(serverAssetVersion, localAssetVersion, StringComparison.Ordinal);
            
            Debug.Log("serverAssetVersion:" + serverAssetVersion + " localAssetVersion:" + localAssetVersion);
            IOSSdk.Log("serverAssetVersion:" + serverAssetVersion + " localAssetVersion:" + localAssetVersion);

            _needUpdateMore = false;

            if (apkVersionOk)
            {
                // Patching also runs on a Windows player when the versions are equal, in which
                // case the patch requested is for one step past the current version.
                if (versionCompare > 0 || (Application.platform == RuntimePlatform.WindowsPlayer && versionCompare == 0))
                {
                    string incAssetVersion = GetIncAssetVersion(localAssetVersion); //本地资源版本递增版本号0.0.0.1
                    _needUpdateMore = string.Compare(serverAssetVersion, incAssetVersion, StringComparison.Ordinal) > 0;
                    serverAssetVersion = incAssetVersion;
                    view.SetLasetVersion(serverAssetVersion, true);
                    string serverPatch = "v" + serverAssetVersion.Replace(".", "");
                    string localPatch = "v" + localAssetVersion.Replace(".", "");
                    string updatePatch = localPatch + "_" + serverPatch + ".zip";
                    updatePatchUrl = serverURL + root + "/" + serverAssetVersion.Replace(".", "_") + "/" + updatePatch;
                    localPatchUrl = Application.persistentDataPath + @"/" + updatePatch;
                    
                    // Both sizes are only for the progress display: the total comes from an HTTP
                    // response header, and the already-downloaded part is the size of any partial
                    // file left from an earlier attempt.
                    int totalDownloadSize = GetTotalPatchSize();
                    view.setSize(totalDownloadSize);
                    int lastDownloadSize = GetLastDownLoadSize();
                    view.SetInitDownLoad(lastDownloadSize, totalDownloadSize);
                    // On carrier data the player is asked to confirm, except for the tw language
                    // mode and the Windows editor, where the download proceeds at once.
                    if (NetWorkState == 2)
                    {
                        if (AppStart.LanguageMode != "tw" && Application.platform != RuntimePlatform.WindowsEditor)
                        {
                            view.labelLoading.text = com.game.manager.LanguageManager.GetWord("UpdateView.WiFiTip");
                            view.LabConfirmTips.text = view.labelLoading.text;
                            view.SetConfirmVisible(true);
                        }
                        else
                        {
                            NetWorkState = 3;
                        }
                    }
                    // Waits, one frame per check, until OnButtonClick moves the state from 2 to 3.
                    while (NetWorkState == 2)
                    {
                        yield return 5;
                    }
                    view.labelLoading.text = com.game.manager.LanguageManager.GetWord("UpdateView.IsDownloading");
                    UpdateAsset();
                    // Polls each frame while the download thread works. When the downloaded byte
                    // count reaches the total (within one byte), the label switches to
                    // decompressing, since the finish callback unpacks the zip before clearing
                    // isUpdate.
                    while (isUpdate)
                    {
                        view.UpdatethreadDownload(threadDownload);
                        if (threadDownload.totalSize > 0 && threadDownload.totalSize <= threadDownload.downloadSize + 1)
                        {
                            UpdateView.Instance.labelLoading.text = com.game.manager.LanguageManager.GetWord("UpdateView.IsDecompressing");
                        }
                        yield return 0;
                    }
                    // The local version advances even on intermediate steps, so the next pass
                    // starts from the version just applied.
                    localAssetVersion = incAssetVersion;
                    // The server version file is saved only after the final step, so the stored
                    // version bundle never claims a version whose patches have not all been
                    // applied. A failed save ends the pass without calling the callback.
                    if (!_needUpdateMore)
                    {
                        string vFileName = (isVersionTest) ? versionTestFileName : versionFileName;
                        if (!CreateFile(Application.persistentDataPath, vFileName, serverversionAsset.bytes))
                        {
                            Debug.LogError("存储下载的版本文件失败，请检查客户端空间:" + vFileName);
                            IOSSdk.Log("存储下载的版本文件失败，请检查客户端空间:" + vFileName);
                            serverversionAsset.assetBundle.Unload(true);
                            serverversionAsset.Dispose();
                            yield break;
                        }
                    }
                }
            }
            // serverAssetVersion holds the step just applied when patching ran, otherwise the
            // server value.
            AppStart.ClientAssetVersion = serverAssetVersion;
            serverversionAsset.assetBundle.Unload(true);
            serverversionAsset.Dispose();
            currentAssetFiles.Clear();
            downLoadList.Clear();
            // Further steps restart this coroutine on the stored AppStart object; the finish
            // callback fires only once the last step is done.
            if (_needUpdateMore)
            {
                _gameObject.GetComponent<AppStart>().StartCoroutine(CheckAssetsUpdate(call, view));
            }
            else
            {
                updateFinish = true;
                if (call != null)
                {
                    AppStart.UpdateFinished = true;
                    call();
                }
            }

            // Recorded for ApkVersion; it falls back to the local client version when the server
            // value is null.
            _apkVersion = (serverApkVersion == null) ? localApkVersion : serverApkVersion;
        }

        private static string GetIncAssetVersion(string assetVer)
        {
            string[] numStrs = assetVer.Split('.');
            int a = int.Parse(numStrs[0]);
            int b = int.Parse(numStrs[1]);
            int c = int.Parse(numStrs[2]);
            int d = int.Parse(numStrs[3]);
            d++;
            if (d > 9)
            {
                d = 0;
                c++;
            }
            if (c > 9)
            {
                c = 0;
                b++;
            }
            if (b > 9)
            {
                b = 0;
                a++;
            }
            return String.Format("{0}.{1}.{2}.{3}", a, b, c, d);
        }

        /// <summary>
        /// Builds the server path of a version file under the platform folder. It uses the "/Test/"
        /// folder only in Tw run mode with no version given, on Android or iPhone, when
        /// MxqyTest.xml exists two folders above the persistent data path; every other case uses
        /// "/Version/".
        /// </summary>
        public static string GetVersionName(string fileName, string version)
        {
            if (version == null)
            {
                if (AppStart.RunMode == SdkRunMode.RunModeTw)
                {
                    if (Application.platform == RuntimePlatform.Android &&
                        System.IO.File.Exists(Application.persistentDataPath + "/../../MxqyTest.xml"))
                    {
                        return root + "/Test/" + fileName;
                    }
                    else if (Application.platform == RuntimePlatform.IPhonePlayer &&
                        System.IO.File.Exists(Application.persistentDataPath + "/../../MxqyTest.xml"))
                    {
                        return root + "/Test/" + fileName;
                    }
                    else
                    {
                        return root + "/Version/" + fileName;
                    }
                }
                else if (AppStart.RunMode == SdkRunMode.RunModeKr)
                {
                    return root + "/Version/" + fileName;
                }
                else
                {
                    return root + "/Version/" + fileName;
                }
            }
            else
            {
                return root + "/Version/" + fileName;
            }
        }

        /// <summary>
        /// The name is lower-cased, and an updated copy in persistent storage wins over the one in
        /// the build. "Font/LabelFont.assetbundle" gives the persistent URL when that file exists
        /// and otherwise the streaming-assets location.
        /// </summary>
        public static string GetLocalAssetBundlePath(string assetsName)
        {
            string assetsNameLower = assetsName.ToLower();
            string assetBundlePath;
            if (System.IO.File.Exists(Application.persistentDataPath + @"/" + assetsNameLower))
            {
                assetBundlePath = persistentDataPath + assetsNameLower;
            }
            else
            {
                assetBundlePath = dataPathURL + assetsNameLower;
            }
            return assetBundlePath;
        }

        /// <summary>
        /// Parses a version text of "key:value" lines, with blank lines skipped. The result always
        /// has four slots, and any slot whose line is absent stays null. The first two values
        /// (client and asset version) and the fourth are the text after the first colon and before
        /// any second one.
        /// </summary>
        private static string[] GetVersionString(string str)
        {
            char[] splitArray = { '\r', '\n' };
            string[] allArray = str.Split(splitArray, System.StringSplitOptions.RemoveEmptyEntries);
            string[] strs = new string[4];
            // Only two, three or four lines are read; any other line count returns four nulls.
            if (allArray.Length == 2)
            {
                strs[0] = allArray[0].Split(':')[1];
                strs[1] = allArray[1].Split(':')[1];
            }
            if (allArray.Length == 3)
            {
                strs[0] = allArray[0].Split(':')[1];
                strs[1] = allArray[1].Split(':')[1];
                strs[2] = allArray[2].Substring(allArray[2].IndexOf(":", StringComparison.Ordinal) + 1);
            }
            if (allArray.Length == 4)
            {
                strs[0] = allArray[0].Split(':')[1];
                strs[1] = allArray[1].Split(':')[1];
                strs[2] = allArray[2].Substring(allArray[2].IndexOf(":", StringComparison.Ordinal) + 1);
                strs[3] = allArray[3].Split(':')[1];
            }
            return strs;
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks that the combined one starts with the
        /// folder plus a separator. A name such as "../x.apk" therefore returns false, and so does
        /// any path that makes GetFullPath throw.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            try
            {
                string baseDir = Path.GetFullPath(folder + @"/");
                string fullPath = Path.GetFullPath(Path.Combine(folder, fileName));
                return fullPath.StartsWith(baseDir, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes bytes to path/fileName, creating the parent folder first and replacing any
        /// existing file. It returns true only after the write and flush succeed; an IOException is
        /// logged and gives false, while other exceptions propagate.
        /// </summary>
        private static bool CreateFile(string path, string fileName,byte[] bytes)
        {
            Stream myStream = null;
            string filePath = path + @"/" + fileName;
            // The folder is everything before the last slash, so a fileName with subfolders such
            // as "a/b.bin" creates "a" under path.
            string directoryName = filePath.Substring(0, filePath.LastIndexOf("/", StringComparison.Ordinal));
            bool fileState = false;
            try
            {
                DirectoryInfo directory = new DirectoryInfo(directoryName);
                if (!directory.Exists)
                {
                    Debug.Log("创建文件夹:" + directoryName);  
                    directory.Create();
                }
                Debug.Log("创建文件:" + filePath);
                FileInfo fileinfo = new FileInfo(filePath);
                myStream = new FileStream(fileinfo.FullName,FileMode.Create,FileAccess.ReadWrite);

                myStream.Write(bytes, 0, bytes.Length);
                myStream.Flush();
                fileState = true;
            }
            catch(IOException e)
            {
                Debug.LogError("写文件失败:" + e.Message);
            }
            finally
            {
                if (myStream != null)
                {
                    myStream.Close();
                    myStream.Dispose();
                }
            }
            return fileState;
        }

        /// <summary>
        /// Creates an empty object under parent with identity rotation, unit scale, zero x and y,
        /// the given z, and the parent's layer; with a null parent it is left at the scene root.
        /// </summary>
        public static GameObject AddChild(GameObject parent,float layer = 0)
        {
            GameObject go = new GameObject();
            if (parent != null)
            {
                Transform t = go.transform;
                t.parent = parent.transform;
                t.localPosition = new Vector3(0, 0, layer);
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
                go.layer = parent.layer;
            }
            return go;
        }

        /// <summary>
        /// Handles the update view's button according to NetWorkState. In state 0 it opens the
        /// download page when no package name is known, opens the downloaded package once it
        /// exists, or starts downloading it. In state 2 it accepts the carrier-data download and
        /// hides the prompt.
        /// </summary>
        public static void OnButtonClick(GameObject obj)
        {
            if (NetWorkState == 0)
            {
                if (_serverApkName == null)
                {
                    Application.OpenURL(OpenURL);
                }
                else if (_apkDownloaded)
                {
                    Application.OpenURL("file://" + _localApkPath);
                }
                else
                {
                    AppStart.Instance.StartCoroutine(DownLoadApk());
                }
            }
            if (NetWorkState == 2)
            {
                NetWorkState = 3;
                UpdateView.Instance.SetConfirmVisible(false);
            } 
        }
        /// <summary>
        /// Downloads the new client package to _localApkPath from the address in _openURL on a
        /// background thread, shows progress each frame, then relabels the button so the next click
        /// in state 0 opens the file.
        /// </summary>
        private static IEnumerator DownLoadApk()
        {
            UpdateView.Instance.SetConfirmVisible(false);
            int totalDownloadSize = GetTotalApkSize();
            UpdateView.Instance.setSize(totalDownloadSize);
            int lastDownloadSize = GetLastDownLoadApkSize();
            UpdateView.Instance.SetInitDownLoad(lastDownloadSize, totalDownloadSize);
            // This waits only if NetWorkState is 2 at this point; otherwise the download starts
            // straight away.
            UpdateNetWorkState();
            while (NetWorkState == 2)
            {
                yield return 5;
            }
            UpdateView.Instance.labelLoading.text = com.game.manager.LanguageManager.GetWord("UpdateView.IsDownloadingNewClient");
            UpdateApk();
            while (isUpdate)
            {
                UpdateView.Instance.UpdatethreadDownload(threadDownload);
                yield return 0;
            }
            UpdateView.Instance.labelLoading.text = com.game.manager.LanguageManager.GetWord("UpdateView.IsInstallingNewClient");
            UpdateView.Instance.LabConfirmTips.text = UpdateView.Instance.labelLoading.text;
            UpdateView.Instance.button.transform.FindChild("label").GetComponent<UILabel>().text = com.game.manager.LanguageManager.GetWord("UpdateView.Install");
            UpdateView.Instance.SetConfirmVisible(true);
            yield return 0;
        }
        /// <summary>
        /// Same carrier-data prompt as in CheckAssetsUpdate, without the Windows editor exception;
        /// only tw language mode skips the prompt.
        /// </summary>
        private static void UpdateNetWorkState()
        {
            if (NetWorkState == 2)
            {
                if (AppStart.LanguageMode != "tw")
                {
                    UpdateView.Instance.labelLoading.text = com.game.manager.LanguageManager.GetWord("UpdateView.WiFiTip");
                    UpdateView.Instance.LabConfirmTips.text = UpdateView.Instance.labelLoading.text;
                    UpdateView.Instance.SetConfirmVisible(true);
                }
                else
                {
                    NetWorkState = 3;
                }
            }
        }

        /// <summary>
        /// Instantiates prefab and places it under parent with the same reset transform and layer
        /// as the other overload; the copy stays at the scene root when parent is null.
        /// </summary>
        public static GameObject AddChild(GameObject parent, GameObject prefab, float layer = 0)
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab);
            if (go != null && parent != null)
            {
                Transform t = go.transform;
                t.parent = parent.transform;
                t.localPosition = new Vector3(0, 0, layer);
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
                go.layer = parent.layer;
            }
            return go;
        }

        /// <summary>
        /// Only sets the abort flag on the current download object; has no effect before a download
        /// has been started.
        /// </summary>
        public static void StopDownload()
        {
            if (threadDownload != null)
            {
                threadDownload.needAbort = true;
            }
        }

        /// <summary>
        /// Starts a fresh download object for the patch at updatePatchUrl, saved to localPatchUrl,
        /// on a new thread, with OnUpdateAssetFinish as the completion callback. isUpdate is set
        /// first so the caller's polling loop is already waiting.
        /// </summary>
        private static void UpdateAsset()
        {
            isUpdate = true;

            threadDownload = new ThreadDownloadPoint();
            threadDownload.updatePatchUrl = updatePatchUrl;
            threadDownload.localPatchUrl = localPatchUrl;
            threadDownload.updateCallback = OnUpdateAssetFinish;
            Debug.Log("updatePatchUrl:" + updatePatchUrl);
            Debug.Log("localPatchUrl:" + localPatchUrl);
            System.Threading.Thread thread = new System.Threading.Thread(threadDownload.DownloadFileBreakPoint);
            threadDownload.downloadThread = thread;
            thread.Start();

        }

        /// <summary>
        /// Same as UpdateAsset but for the client package, with OnUpdateApkFinish as the completion
        /// callback.
        /// </summary>
        private static void UpdateApk()
        {

            isUpdate = true;

            threadDownload = new ThreadDownloadPoint();
            threadDownload.updatePatchUrl = _openURL;
            threadDownload.localPatchUrl = _localApkPath;
            threadDownload.updateCallback = OnUpdateApkFinish;
            System.Threading.Thread thread = new System.Threading.Thread(threadDownload.DownloadFileBreakPoint);
            threadDownload.downloadThread = thread;
            thread.Start();
        }

        /// <summary>
        /// Makes a blocking HTTP request to read the patch size from the response's content length;
        /// it returns 0 if the request throws.
        /// </summary>
        private static int GetTotalPatchSize()
        {
            long contentLength = 0;
            try
            {
                var uri = new Uri(updatePatchUrl);
                System.Net.HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);
                System.Net.HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                long totalBytes = response.ContentLength;
                response.Close();
                request.Abort();
                contentLength = totalBytes;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);
            }
            return (int)contentLength;
        }

        /// <summary>
        /// Same size lookup as GetTotalPatchSize, for the client package address.
        /// </summary>
        private static int GetTotalApkSize()
        {
            long contentLength = 0;
            try
            {
                var uri = new Uri(_openURL);
                System.Net.HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);
                System.Net.HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                long totalBytes = response.ContentLength;
                response.Close();
                request.Abort();
                contentLength = totalBytes;
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);

            }
            return (int)contentLength;
        }
        /// <summary>
        /// Size of the partly downloaded client package, or 0 when none exists or it cannot be
        /// opened.
        /// </summary>
        private static int GetLastDownLoadApkSize()
        {
            int finishedDownLoadsize = 0;
            try
            {
                if (File.Exists(_localApkPath))
                {
                    using (FileStream fs = new FileStream(_localApkPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        finishedDownLoadsize = (int)fs.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);
            }
            return finishedDownLoadsize;
        }
        /// <summary>
        /// Size of the partly downloaded patch zip, or 0 when none exists or it cannot be opened;
        /// shown as the starting progress.
        /// </summary>
        private static int GetLastDownLoadSize()
        {
            int finishedDownLoadsize = 0;
            try
            {
                if (File.Exists(localPatchUrl))
                {
                    using (FileStream fs = new FileStream(localPatchUrl, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        finishedDownLoadsize = (int)fs.Length;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);

            }
            return finishedDownLoadsize;
        }

        /// <summary>
        /// Unpacks the patch zip into persistent storage, which is where GetLocalAssetBundlePath
        /// looks first. The zip is then deleted so its name is free for later downloads, and
        /// clearing isUpdate lets CheckAssetsUpdate continue.
        /// </summary>
        private static void OnUpdateAssetFinish()
        {
            if (File.Exists(localPatchUrl))
            {
                FileStream localZipStream = File.OpenRead(localPatchUrl);
                Util.DecompressToDirectory(localZipStream, persistentPath);
            }
            if (File.Exists(localPatchUrl))
            {
                File.Delete(localPatchUrl);
            }
            isUpdate = false;
         
        }

        /// <summary>
        /// Marks the package as downloaded so the next button click opens it, and clears isUpdate
        /// to end DownLoadApk's loop.
        /// </summary>
        private static void OnUpdateApkFinish()
        {
            Debug.Log("_localApkPath:" + _localApkPath);
            _apkDownloaded = true;
            isUpdate = false;
        }

        /// <summary>
        /// Returns the client version recorded at the end of the last CheckAssetsUpdate pass, or
        /// null before one finishes; the argument is not read.
        /// </summary>
        public static string ApkVersion(int type)
        {
            return  _apkVersion;
        }


        /// <summary>
        /// Object passed to ClientStart, whose AppStart component runs the follow-up
        /// CheckAssetsUpdate passes.
        /// </summary>
        private static GameObject _gameObject;
    }
}
