/*
 * Checks the Android new-client prompt from end to end. Each test serves a version file with a
 * newer apk line, starts the Player host and presses the prompt's button. It then reads the
 * Player's printed output and the persistent folder to see whether the store address was opened or
 * the package was downloaded and opened. Prompted is the shared first half of every test.
 */
using System;
using System.IO;
using Xunit;
using static Repo;

/// <summary>The new-client prompt on Android, run with the Player host against the CDN stand-in.</summary>
public class NewClientTests
{
    static Player Prompted(Cdn cdn, string persistent, string lines)
    {
        // The caller's url: and name: lines are appended after the apk and asset lines, so each
        // test picks what the button targets.
        cdn.Put("Android/Version/version.assetbundle", Version("apk:1.0.1\nasset:1.0.0.0\n" + lines));
        Player player = new Player(cdn.Port, persistent);
        Assert.True(player.WaitFor("[loadinglabel] " + Word("UpdateView.NewApkVersion")));
        Assert.True(player.WaitFor("[label] " + Word("UpdateView.Download")));
        // Click writes an empty line to the Player's input, which presses the button the two waits
        // have just seen; the caller owns the running Player and disposes it.
        player.Click();
        return player;
    }

    [Fact]
    public void WithNoApkNameTheButtonOpensTheStoreAddress()
    {
        using Cdn cdn = new Cdn();
        using Player player = Prompted(cdn, Temp(), "url:http://client-cdn.example/new");
        Assert.True(player.WaitFor("OpenURL: http://client-cdn.example/new"));
    }

    [Fact]
    public void WithAnApkNameTheButtonDownloadsItThenInstallOpensTheDownloadedApk()
    {
        using Cdn cdn = new Cdn();
        // 200 KB of random bytes make the byte-for-byte comparison after the download meaningful.
        byte[] apk = new byte[200 * 1024];
        Random.Shared.NextBytes(apk);
        cdn.Put("Android/game.apk", apk);
        string persistent = Temp();
        using Player player = Prompted(cdn, persistent, "url:http://res-cdn.example/Android/game.apk\nname:game.apk");
        Assert.True(player.WaitFor("[label] " + Word("UpdateView.Install")));
        Assert.Contains("[tips] " + Word("UpdateView.IsInstallingNewClient"), player.Output);
        Assert.Equal(apk, File.ReadAllBytes(persistent + "/game.apk"));
        player.Click();
        Assert.True(player.WaitFor("OpenURL: file://" + persistent + "/game.apk"));
    }

    [Fact]
    public void AnApkNameOutsideThePersistentFolderFallsBackToTheStoreAddress()
    {
        using Cdn cdn = new Cdn();
        cdn.Put("Android/x.apk", new byte[10]);
        string persistent = Temp();
        using Player player = Prompted(cdn, persistent + "/data", "url:http://res-cdn.example/Android/x.apk\nname:../x.apk");
        Assert.True(player.WaitFor("OpenURL: http://res-cdn.example/Android/x.apk"));
        Assert.False(File.Exists(persistent + "/x.apk"));
    }
}
