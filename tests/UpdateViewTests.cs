/*
 * Exercises the update screen in-process. The constructor loads the language table through Word
 * and takes the UpdateView singleton. Open sets the package content and opens the shipped
 * updateview bundle, and Find and Text read objects and labels under fixed paths of the screen's
 * hierarchy. Each test opens the screen and Dispose closes it, so no test inherits an open screen.
 */
using System;
using Assets.Plugins;
using UnityEngine;
using Xunit;
using static Repo;

/// <summary>The update screen's calls, in-process on the shipped screen with the shipped language table.</summary>
public class UpdateViewTests : IDisposable
{
    readonly UpdateView view;

    public UpdateViewTests()
    {
        // Calling Word runs Repo's static constructor, which sets up the language table before the
        // screen reads any text.
        Word("UpdateView.Version");
        view = UpdateView.Instance;
    }

    void Open(PackageContent content = PackageContent.FULL)
    {
        // The package content is set on AppStart before openView, which the two logo tests depend
        // on.
        AppStart.GetPackageContent = content;
        WWW bundle = new WWW(Path("src/Assets/StreamingAssets/ui/update/updateview.assetbundle"));
        view.openView((GameObject)bundle.assetBundle.LoadAsset("updateview"));
    }

    GameObject Find(string path) => view.obj.transform.Find(path).gameObject;

    string Text(string name) => Find("center/offset/Bottom/LoadingInfo/" + name).GetComponent<UILabel>().text;

    public void Dispose() => view.closeView();

    [Fact]
    public void TheScreenOpensAndShowsVersionsSizesAndTheConfirmDialog()
    {
        Open();
        Assert.Equal(Word("UpdateView.CheckUpdateInfo"), Text("loadinglabel"));
        Assert.False(Find("Confirm").activeSelf);
        Assert.True(Find("center/offset/logo").activeSelf);
        Assert.False(Find("center/offset/logo2").activeSelf);
        Assert.Equal(Word("UpdateView.CopyRight"), Find("center/offset/copyright").GetComponent<UILabel>().text);
        view.SetLasetVersion("1.0.0.2", true);
        Assert.True(Find("center/offset/Bottom/LoadingInfo/VersionInfo").activeInHierarchy);
        Assert.Equal(Word("UpdateView.Version") + "1.0.0.2", Text("VersionInfo"));
        // setCurrentVersion overwrites the same label that SetLasetVersion filled.
        view.setCurrentVersion("1.0.0.1");
        Assert.Equal(Word("UpdateView.Version") + "1.0.0.1", Text("VersionInfo"));
        view.setSize(2048);
        Assert.Equal(Word("UpdateView.DataSize") + "2KB", Text("asset_size"));
        // setSize also resets the percent, shown with two decimals.
        Assert.Equal("0.00%", Text("percent"));
        view.SetInitDownLoad(1024, 2048);
        Assert.Equal("50%", Text("percent"));
        Assert.Equal(Word("UpdateView.DownloadSize") + "1KB/2KB", Text("loadinglabel"));
        view.SetInfo("info");
        Assert.Equal("info", Text("loadinglabel"));
        view.SetNewApkVersion();
        Assert.Equal(Word("UpdateView.NewApkVersion"), Text("loadinglabel"));
        view.SetConfirmVisible(true);
        Assert.True(Find("Confirm").activeInHierarchy);
    }

    [Fact]
    public void SizesShowInBytesWholeKilobytesAndTruncatedMegabytes()
    {
        Open();
        // Below 1024 the size is plain bytes, and kilobytes drop the fraction (1536 shows 1KB).
        // 1,572,864 bytes is exactly 1.5 MB, and 1,577,800, about 1.505 MB, still shows 1.5MB.
        foreach (var (bytes, shown) in new[] { (1023, "1023B"), (1024, "1KB"), (1536, "1KB"), (1572864, "1.5MB"), (1577800, "1.5MB") })
        {
            view.setSize(bytes);
            Assert.Equal(Word("UpdateView.DataSize") + shown, Text("asset_size"));
        }
    }

    [Fact]
    public void PercentsRoundOnStartAndTruncateWhileFilesDownload()
    {
        Open();
        // On start, 1 of 3 shows a whole 33%.
        view.SetInitDownLoad(1, 3);
        Assert.Equal("33%", Text("percent"));
        view.setSize(1000000);
        WWW done = new WWW(Path("stubs/cdn/Android/Version/version.assetbundle"));
        // SetDownLoading adds its bytes to a running count. 100,000 of 1,000,000 shows 10%, and
        // 23,456 more makes 123,456, shown as 12.34% (cut from 12.3456) and 120KB/976KB in whole
        // kilobytes.
        view.SetDownLoading(done, 100000);
        Assert.Equal("10%", Text("percent"));
        view.SetDownLoading(done, 23456);
        Assert.Equal("12.34%", Text("percent"));
        Assert.Equal(Word("UpdateView.DownloadSize") + "120KB/976KB", Text("loadinglabel"));
    }

    [Fact]
    public void AStatusMessageReplacesTheByteCount()
    {
        Open();
        // 100 of 200 bytes gives 50% and a byte count; once UpdateInfo is set, it replaces the
        // count in the loading label.
        ThreadDownloadPoint download = new ThreadDownloadPoint { totalSize = 200, downloadSize = 100 };
        view.UpdatethreadDownload(download);
        Assert.Equal("50%", Text("percent"));
        Assert.Equal(Word("UpdateView.DownloadSize") + "100B/200B", Text("loadinglabel"));
        download.UpdateInfo = Word("UpdateView.NetFail");
        view.UpdatethreadDownload(download);
        Assert.Equal(Word("UpdateView.NetFail"), Text("loadinglabel"));
        // A point with only a status and zero sizes leaves the percent at the earlier 50%.
        view.UpdatethreadDownload(new ThreadDownloadPoint { UpdateInfo = "status" });
        Assert.Equal("status", Text("loadinglabel"));
        Assert.Equal("50%", Text("percent"));
    }

    [Fact]
    public void TheOtherPackageShowsTheSecondLogoAndCopyright()
    {
        Open(PackageContent.SMALL);
        Assert.False(Find("center/offset/logo").activeSelf);
        Assert.True(Find("center/offset/logo2").activeSelf);
        Assert.Equal(Word("UpdateView.CopyRight2"), Find("center/offset/copyright").GetComponent<UILabel>().text);
    }

    [Fact]
    public void SetLayerReachesTheWholeSubtreeAndCloseViewTwiceIsHarmless()
    {
        Open();
        // The percent label opens on the TopUI layer and the tip on layer 0. SetLayer then reaches
        // nested children such as the confirm button's label.
        Assert.Equal(LayerMask.NameToLayer("TopUI"), Find("center/offset/Bottom/LoadingInfo/percent").layer);
        Assert.Equal(0, Find("center/offset/tip").layer);
        UpdateView.SetLayer(view.obj, 3);
        Assert.Equal(3, Find("Confirm/btn_ok/label").layer);
        GameObject screen = view.obj;
        // A second closeView does no harm. Closing deactivates the screen object and swaps the
        // singleton for a new one whose obj is null.
        view.closeView();
        view.closeView();
        Assert.False(screen.activeSelf);
        Assert.NotSame(view, UpdateView.Instance);
        Assert.Null(UpdateView.Instance.obj);
    }
}
