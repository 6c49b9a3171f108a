using UnityEngine;

namespace Assets.Plugins
{
    /// <summary>
    /// The SDK channel the client runs for. The plain mode, served by the else branches, is the default.
    /// </summary>
    public enum SdkRunMode
    {
        RunModeNormal,
        RunModeTw,
        RunModeKr,
        RunModeKakao
    }

    /// <summary>
    /// What the package holds: the full game, or the smaller package with its own logo and copyright.
    /// </summary>
    public enum PackageContent
    {
        FULL,
        SMALL
    }

    public delegate void UpdateFinish();

    /// <summary>
    /// The start object of the game's first scene: it runs the start-up resource update and keeps the
    /// versions the update ends with.
    /// </summary>
    public class AppStart : MonoBehaviour
    {
        public static AppStart Instance;
        public static SdkRunMode RunMode = SdkRunMode.RunModeNormal;
        public static string LanguageMode = "zh";
        public static PackageContent GetPackageContent = PackageContent.FULL;
        public static string ClientAssetVersion;
        public static string ClientApkVersion;
        public static string ServerAssetVersion;
        public static string ServerApkVersion;
        public static bool UpdateFinished;

        void Start()
        {
            Instance = this;
            StartCoroutine(ClientUpdate.ClientStart(gameObject, OnUpdateFinish));
        }

        void OnApplicationQuit()
        {
            ClientUpdate.StopDownload();
        }

        private void OnUpdateFinish()
        {
            Debug.Log(string.Format("update finished: ClientAssetVersion {0}, ClientApkVersion {1}, ServerAssetVersion {2}, ServerApkVersion {3}",
                ClientAssetVersion, ClientApkVersion, ServerAssetVersion, ServerApkVersion));
        }
    }
}
