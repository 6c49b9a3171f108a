/*
 * Checks start-up through the Player host and a CDN serving stubs/cdn. A normal start shows the
 * table texts and the CDN's version, and an older package's downloads are removed from the
 * persistent folder. With no network, the screen waits without requesting the version file until
 * the Player is quit.
 */
using System.IO;
using Xunit;
using static Repo;

/// <summary>The start-up and the server check, run as a player runs them: the Player host against the CDN stand-in.</summary>
public class StartUpTests
{
    [Fact]
    public void StartOpensTheScreenWithTableTextsShowsTheCdnVersionAndFinishes()
    {
        using Cdn cdn = new Cdn(Path("stubs/cdn"));
        using Player player = new Player(cdn.Port, Temp());
        Assert.True(player.Ends());
        Assert.Contains("[loadinglabel] " + Word("UpdateView.CheckUpdateInfo"), player.Output);
        Assert.Contains("[tip] " + Word("UpdateView.GameTips"), player.Output);
        Assert.Contains("[VersionInfo] " + Word("UpdateView.Version") + "1.0.0.0", player.Output);
        Assert.Contains("update finished: ClientAssetVersion 1.0.0.0", player.Output);
    }

    [Fact]
    public void DownloadsOfAnOlderPackageAreWipedAtStart()
    {
        string persistent = Temp();
        // The stored apk 0.9.0 belongs to an older package, so the whole folder, the one-byte
        // table included, must be emptied and the shipped tip shown.
        Write(persistent + "/version.assetbundle", Version("apk:0.9.0\nasset:0.9.0.3"));
        Write(persistent + "/xml/zh.assetbundle", new byte[] { 1 });
        using Cdn cdn = new Cdn(Path("stubs/cdn"));
        using Player player = new Player(cdn.Port, persistent);
        Assert.True(player.Ends());
        Assert.Empty(Directory.GetFileSystemEntries(persistent));
        Assert.Contains("[tip] " + Word("UpdateView.GameTips"), player.Output);
        Assert.Contains("update finished: ClientAssetVersion 1.0.0.0", player.Output);
    }

    [Fact]
    public void WithNoNetworkTheScreenShowsNetFailAndWaits()
    {
        using Cdn cdn = new Cdn(Path("stubs/cdn"));
        using Player player = new Player(cdn.Port, Temp(), "--network NotReachable");
        Assert.True(player.WaitFor("[loadinglabel] " + Word("UpdateView.NetFail")));
        // A false result from Ends(2) shows the Player is still waiting. The log proves no version
        // request went out, and Quit closes the input to end it.
        Assert.False(player.Ends(2));
        Assert.DoesNotContain("version.assetbundle", cdn.Log);
        Assert.True(player.Quit());
    }
}
