/*
 * Drives the asset patch update through real processes. A CDN process serves a version file and
 * zip patches under per-version folders, and the Player host starts against it with a chosen
 * persistent folder. The tests then read the Player's output, the CDN's access log and the
 * persistent folder. Zip, Table, OnePatch and Stored build the served files and the starting
 * persistent state. The CDN is configured per test with an nginx directive that slows it or
 * refuses ranges. Each test checks one outcome: patches applied in turn, resumed or restarted
 * downloads, a carrier-network wait, an unreachable CDN, a quit mid-download, and a patch address
 * where the version rolls over.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static Repo;

/// <summary>The asset patch update and its abort, run with the Player host against the CDN stand-in.</summary>
public class PatchUpdateTests
{
    static byte[] Zip(string name, byte[] data)
    {
        // The central directory of a zip is written only when the archive is disposed, so the
        // inner using blocks close the entry and then the archive before ToArray reads the bytes.
        MemoryStream memory = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(memory, ZipArchiveMode.Create))
        using (Stream entry = zip.CreateEntry(name).Open()) entry.Write(data);
        return memory.ToArray();
    }

    /// <summary>
    /// Builds a language table that differs from the shipped one only in its game-tips text, so the
    /// tip shown or the file on disk tells which patch was applied last.
    /// </summary>
    static byte[] Table(string tip) => Encoding.UTF8.GetBytes(File.ReadAllText(Path("src/Assets/StreamingAssets/xml/zh.assetbundle"))
        .Replace(Word("UpdateView.GameTips"), tip));

    /// <summary>A CDN at 1.0.0.1 whose one patch holds 256 KB of random data.</summary>
    static Cdn OnePatch(string conf, out byte[] data, out byte[] zip)
    {
        Cdn cdn = new Cdn(conf: conf);
        data = new byte[256 * 1024];
        // Random data barely compresses, so the zip stays near 256 KB and a rate-limited download
        // lasts long enough to be watched.
        Random.Shared.NextBytes(data);
        zip = Zip("data/big.bin", data);
        cdn.Put("Android/Version/version.assetbundle", Version("apk:1.0.0\nasset:1.0.0.1"));
        cdn.Put("Android/1_0_0_1/v1000_v1001.zip", zip);
        return cdn;
    }

    /// <summary>A persistent folder where an update of this package has stored version 1.0.0.0; a
    /// partial download stays there only then, as a start without it wipes the folder.</summary>
    static string Stored()
    {
        string persistent = Temp();
        Write(persistent + "/version.assetbundle", Version("apk:1.0.0\nasset:1.0.0.0"));
        return persistent;
    }

    [Fact]
    public void TwoPatchesAreAppliedInTurnAndASecondStartFindsNothing()
    {
        using Cdn cdn = new Cdn();
        cdn.Put("Android/Version/version.assetbundle", Version("apk:1.0.0\nasset:1.0.0.2"));
        cdn.Put("Android/1_0_0_1/v1000_v1001.zip", Zip("xml/zh.assetbundle", Table("patch one")));
        cdn.Put("Android/1_0_0_2/v1001_v1002.zip", Zip("xml/zh.assetbundle", Table("patch two")));
        string persistent = Temp();
        using (Player player = new Player(cdn.Port, persistent))
        {
            // Ends waits for the Player to quit by itself, which these tests expect once the
            // update has finished.
            Assert.True(player.Ends());
            Assert.Contains("update finished: ClientAssetVersion 1.0.0.2", player.Output);
        }
        Assert.Contains("patch two", File.ReadAllText(persistent + "/xml/zh.assetbundle"));
        // No zip may be left in the persistent folder once its patch is unpacked.
        Assert.Empty(Directory.GetFiles(persistent, "*.zip"));
        Assert.Equal(Version("apk:1.0.0\nasset:1.0.0.2"), File.ReadAllBytes(persistent + "/version.assetbundle"));
        Assert.Contains("v1000_v1001.zip", cdn.Log);
        // Counts every "zip" in the access log, one per patch request so far; the second start
        // must add none.
        int fetched = Regex.Matches(cdn.Log, "zip").Count;

        using (Player again = new Player(cdn.Port, persistent))
        {
            Assert.True(again.Ends());
            // The second start still shows the tip from patch two, so the patched table is read
            // from the persistent folder rather than fetched again.
            Assert.Contains("[tip] patch two", again.Output);
            Assert.Contains("update finished: ClientAssetVersion 1.0.0.2", again.Output);
        }
        Assert.Equal(fetched, Regex.Matches(cdn.Log, "zip").Count);
    }

    [Fact]
    public void APartialZipIsResumedFromItsShareWithTheProgressShown()
    {
        using Cdn cdn = OnePatch("limit_rate 64k;", out byte[] data, out byte[] zip);
        string persistent = Stored();
        // For a zip of, say, 262,300 bytes, half is 131,150. The Player should then ask for
        // bytes=131150- and get a 206 carrying the other 131,150 bytes, as the log check below
        // expects.
        int half = zip.Length / 2;
        Write(persistent + "/v1000_v1001.zip", zip.Take(half).ToArray());
        using Player player = new Player(cdn.Port, persistent);
        Assert.True(player.Ends());
        // The size is shown in whole kilobytes by integer division.
        Assert.Contains("[asset_size] " + Word("UpdateView.DataSize") + zip.Length / 1024 + "KB", player.Output);
        Assert.Contains("[percent] 50%", player.Output);
        // The first percent shown is the share already on disk. Some later percent must fall
        // strictly between 50 and 100, which the 64k rate leaves time to print.
        Assert.Contains(Regex.Matches(player.Output, @"\[percent\] (\d+)%").Select(m => int.Parse(m.Groups[1].Value)), p => p > 50 && p < 100);
        Assert.Matches($@"\[loadinglabel\] {Word("UpdateView.DownloadSize")}\d+KB/{zip.Length / 1024}KB", player.Output);
        Assert.Contains($"206 {zip.Length - half} \"bytes={half}-\"", cdn.Log);
        Assert.Equal(data, File.ReadAllBytes(persistent + "/data/big.bin"));
        Assert.False(File.Exists(persistent + "/v1000_v1001.zip"));
        Assert.Contains("update finished: ClientAssetVersion 1.0.0.1", player.Output);
    }

    [Fact]
    public void AServerThatIgnoresRangeIsDownloadedAfresh()
    {
        using Cdn cdn = OnePatch("max_ranges 0;", out byte[] data, out byte[] zip);
        string persistent = Stored();
        // The half file is all 0xff bytes, so a correct big.bin proves the Player dropped it and
        // used the full 200 reply instead of appending to it.
        Write(persistent + "/v1000_v1001.zip", Enumerable.Repeat((byte)0xff, zip.Length / 2).ToArray());
        using Player player = new Player(cdn.Port, persistent);
        Assert.True(player.Ends());
        // With ranges refused, nginx answers the range request with 200 and the full length; the
        // log is passed as the failure message.
        Assert.True(cdn.Log.Contains($"200 {zip.Length} \"bytes={zip.Length / 2}-\""), cdn.Log);
        Assert.Equal(data, File.ReadAllBytes(persistent + "/data/big.bin"));
    }

    [Fact]
    public void OnACarrierNetworkTheDownloadWaitsForTheConfirmButton()
    {
        using Cdn cdn = OnePatch("", out byte[] data, out _);
        string persistent = Temp();
        using Player player = new Player(cdn.Port, persistent, "--network ReachableViaCarrierDataNetwork");
        // On a carrier network the Player asks first. The one-second sleep then shows that no
        // partial zip is started before the click.
        Assert.True(player.WaitFor("[tips] " + Word("UpdateView.WiFiTip")));
        Assert.True(player.WaitFor("[label] " + Word("UpdateView.Download")));
        Thread.Sleep(1000);
        Assert.False(File.Exists(persistent + "/v1000_v1001.zip"));
        player.Click();
        Assert.True(player.Ends());
        Assert.Equal(data, File.ReadAllBytes(persistent + "/data/big.bin"));
        Assert.Contains("update finished: ClientAssetVersion 1.0.0.1", player.Output);
    }

    [Fact]
    public void AnUnreachableCdnShowsServerFailAndStillFinishes()
    {
        using Player player = new Player(FreePort(), Temp());
        Assert.True(player.Ends());
        Assert.Contains("[loadinglabel] " + Word("UpdateView.ServerFail"), player.Output);
        Assert.Contains("update finished: ClientAssetVersion 1.0.0.0", player.Output);
    }

    [Fact]
    public void QuittingDuringADownloadStopsItAndKeepsThePartialFile()
    {
        using Cdn cdn = OnePatch("limit_rate 16k;", out _, out byte[] zip);
        string persistent = Temp();
        string partial = persistent + "/v1000_v1001.zip";
        using Player player = new Player(cdn.Port, persistent);
        // Polls for up to ten seconds until the partial zip holds some bytes; at 16k per second
        // the patch is then still far from done.
        for (int i = 0; i < 200 && !(File.Exists(partial) && new FileInfo(partial).Length > 0); i++) Thread.Sleep(50);
        Assert.True(player.Quit());
        long kept = new FileInfo(partial).Length;
        // The kept file must be neither empty nor complete and must not grow in the next half
        // second, so the download stopped with the Player; nothing was unpacked either.
        Assert.InRange(kept, 1, zip.Length - 1);
        Thread.Sleep(500);
        Assert.Equal(kept, new FileInfo(partial).Length);
        Assert.False(Directory.Exists(persistent + "/data"));
    }

    [Fact]
    public void TheNextVersionCarriesIntoThePatchAddress()
    {
        using Cdn cdn = new Cdn();
        cdn.Put("Android/Version/version.assetbundle", Version("apk:1.0.0\nasset:1.0.1.0"));
        cdn.Put("Android/1_0_1_0/v1009_v1010.zip", Zip("xml/zh.assetbundle", Table("patch 1.0.1.0")));
        string persistent = Temp();
        Write(persistent + "/version.assetbundle", Version("apk:1.0.0\nasset:1.0.0.9"));
        using Player player = new Player(cdn.Port, persistent);
        Assert.True(player.Ends());
        Assert.Contains("update finished: ClientAssetVersion 1.0.1.0", player.Output);
        Assert.Contains("patch 1.0.1.0", File.ReadAllText(persistent + "/xml/zh.assetbundle"));
    }
}
