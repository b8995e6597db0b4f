/*
 * Runs the banner component end to end against a local feeder server and an on-disk cache, and
 * checks downloads, cache use and the interstitial and gallery dialogs. The constructor gives each
 * test a free loopback port for the feeder, a host mapping that points there, a new temporary
 * cache folder and a console captured into m_log, and Dispose undoes all of these. Cache seeds a
 * config, images and a timestamp before Start initializes the component. Start is where the tests
 * expect the cache to be read and the server to be asked. Assertions read the log for request
 * lines, status lines and opened links.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NORTALOR;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class BannerTests : EngineTest
{
    /// <summary>
    /// PlayerPrefs key that holds the config's download time in seconds since the Unix epoch; Cache
    /// writes 0 here for a stale config.
    /// </summary>
    private const string c_timestampKey = "zepto_bms_config_timestamp";
    private static readonly string s_data = Path.Combine(AppContext.BaseDirectory, "data");
    private readonly string m_cache = Directory.CreateTempSubdirectory("bms-test").FullName;
    private readonly BmsFeeder m_feeder;
    private readonly StringWriter m_log = new StringWriter();
    private readonly TextWriter m_console = Console.Out;

    public BannerTests()
    {
        // Binding to port 0 makes the OS pick a free port, which is read back and released so the
        // feeder can listen on it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        m_feeder = new BmsFeeder(s_data, port);
        Environment.SetEnvironmentVariable("UNITY_WEB_HOSTS", $"demo.bms.promo-banners-dev.example=http://127.0.0.1:{port}");
        Application.temporaryCachePath = m_cache;
        // Captures console output so tests can look for GET lines, HTTP status lines and OpenURL
        // entries.
        Console.SetOut(m_log);
    }

    public override void Dispose()
    {
        // Destroys the scene and clears static state first, while output is still captured, then
        // restores the console, stops the feeder and deletes the cache folder.
        base.Dispose();
        Console.SetOut(m_console);
        m_feeder.Dispose();
        Directory.Delete(m_cache, true);
    }

    private string cacheFolder => Path.Combine(m_cache, "zeptobms");

    private static BMS Start(string app, string locale = null)
    {
        // A 1080 by 1920 screen whose safe area covers all of it; the screen is set before the
        // canvas exists because the root canvas sizes itself from it.
        var canvas = NewCanvas(1080, 1920, new Rect(0, 0, 1080, 1920));
        var bms = Host.Add<BMS>("BMS", canvas.transform);
        bms.Initialize(BMS.ServerEnvironment.Demo, BMS.Store.AndroidGooglePlay, app);
        bms.locale = locale ?? bms.locale;
        return bms;
    }

    /// <summary>
    /// Puts a config and the named images from the example's data into the cache, with a fresh
    /// timestamp unless the config is to be taken as stale.
    /// </summary>
    private void Cache(string config, bool fresh, params string[] images)
    {
        Directory.CreateDirectory(cacheFolder);
        File.WriteAllText(Path.Combine(cacheFolder, "config.xml"), config);
        foreach (var image in images)
        {
            File.Copy(Path.Combine(s_data, "images", image), Path.Combine(cacheFolder, image));
        }
        // The current epoch seconds mark the config as just downloaded; 0 puts it far in the past,
        // and the stale test shows the component then fetches again.
        PlayerPrefs.SetFloat(c_timestampKey, fresh ? (float)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds : 0);
    }

    private static string Config(params (string id, string image, string type)[] banners)
    {
        // Each banner uses its id as the link suffix and as its English text, so ("a", …) yields a
        // link ending in /a and text a.
        return "<remotedata><banners>" + string.Concat(banners.Select(b =>
            $"<banner id=\"{b.id}\" image_id=\"{b.image}\" type=\"{b.type}\"><url>https://games.example/{b.id}</url><text><en>{b.id}</en></text></banner>")) + "</banners></remotedata>";
    }

    [Fact]
    public void StaleConfigIsDownloadedWithItsImagesIntoTheCacheEvenOverABrokenOne()
    {
        // An unclosed document serves as a corrupt cached config; with a zero timestamp it must be
        // downloaded over.
        Cache("<remotedata><banners>", false);

        var bms = Start("demo_game");

        Assert.Contains("GET /bms-feeder/csp?app=demo_game&fv=4&platform=android&store=google&", m_log.ToString());
        Assert.Equal(File.ReadAllText(Path.Combine(s_data, "demo_game.xml")), File.ReadAllText(Path.Combine(cacheFolder, "config.xml")));
        Assert.All(Directory.GetFiles(Path.Combine(s_data, "images")), image => Assert.True(File.Exists(Path.Combine(cacheFolder, Path.GetFileName(image)))));
        Assert.NotEqual(0, PlayerPrefs.GetFloat(c_timestampKey));
        Assert.True(bms.IsReadyToShow(Banner.Type.InterstitialRoulette));
    }

    [Fact]
    public void ServerErrorIsLoggedAndLeavesCachedConfigAndTimestamp()
    {
        var config = Config(("a", "tower_portrait.png", "interstitial_roulette"));
        Cache(config, false, "tower_portrait.png");

        var bms = Start("unknown_game");

        Assert.Contains("HTTP/1.1 404", m_log.ToString());
        Assert.Equal(config, File.ReadAllText(Path.Combine(cacheFolder, "config.xml")));
        // The timestamp stays 0, so a failed request is not counted as a fresh download.
        Assert.Equal(0, PlayerPrefs.GetFloat(c_timestampKey));
        Assert.True(bms.IsReadyToShow(Banner.Type.InterstitialRoulette));
    }

    [Fact]
    public void FreshCachedConfigIsUsedWithoutTheServer()
    {
        Cache(Config(("a", "tower_gallery.png", "more_games_gallery")), true, "tower_gallery.png");

        var bms = Start("demo_game");

        Assert.DoesNotContain("GET ", m_log.ToString());
        Assert.True(bms.IsReadyToShow(Banner.Type.MoreGames));
        Assert.False(bms.IsReadyToShow(Banner.Type.InterstitialRoulette));
    }

    [Fact]
    public void ReadinessFollowsTheFirstBannerAndEscapingIdsAreNotDownloaded()
    {
        // Banner a comes first, and its image id climbs out of the cache folder; b and c have
        // cached images.
        Cache(Config(("a", "../x", "interstitial_roulette"), ("b", "tower_portrait.png", "interstitial_roulette"),
            ("c", "tower_gallery.png", "more_games_gallery")), true, "tower_portrait.png", "tower_gallery.png");

        var bms = Start("demo_game");

        Assert.DoesNotContain("id=../x", m_log.ToString());
        Assert.False(File.Exists(Path.Combine(m_cache, "x")));
        // Readiness follows a type's first banner only, so b's cached image does not make the
        // interstitial ready.
        Assert.False(bms.IsReadyToShow(Banner.Type.InterstitialRoulette));
        Assert.True(bms.IsReadyToShow(Banner.Type.MoreGames));
    }

    [Fact]
    public void InterstitialShowsCyclesClicksAndCloses()
    {
        // Nothing is cached here, so the ids, texts and image sizes below come from the feeder's
        // demo data.
        var bms = Start("demo_game");
        string shown = null, clicked = null;
        var closed = false;

        bms.Show(Banner.Type.InterstitialRoulette, () => closed = true, (id, advertiser, campaign) => shown = $"{id} {advertiser} {campaign}", (id, _, _) => clicked = id);

        var dialog = Object.FindObjectsOfType<Interstitial>().Single();
        var root = dialog.transform;
        Assert.Same(bms.transform.parent, root.parent);
        Assert.Equal("tower-1 Tower Studio winter", shown);
        Assert.Equal("Climb the tower!", root.Find("Text").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(64, root.Find("Banner").GetComponent<UnityEngine.UI.Image>().sprite.texture.width);
        Assert.Equal(64f / 96, root.Find("Banner").GetComponent<UnityEngine.UI.AspectRatioFitter>().aspectRatio);
        Assert.True(root.Find("LeftArrow").gameObject.activeSelf);
        Assert.Equal(3, root.Find("Crumbs").childCount);

        // Paging from index 0: right goes to 1, then two steps left go to 0 and wrap to 2, the
        // last banner. The current crumb is white and the others have alpha 0.5.
        dialog.OnRightArrow();
        Assert.Equal("racer-1 Racer Works launch", shown);
        Assert.Equal(Color.white, root.Find("Crumbs").GetChild(1).GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal(0.5f, root.Find("Crumbs").GetChild(0).GetComponent<UnityEngine.UI.Image>().color.a);
        dialog.OnLeftArrow();
        dialog.OnLeftArrow();
        Assert.StartsWith("puzzle-1", shown);

        dialog.OnClickThrough();
        Assert.Equal("puzzle-1", clicked);
        Assert.Contains("OpenURL: https://games.example/puzzle", m_log.ToString());

        // Closing runs the close callback and sets the animator's Dismiss flag; the test sends
        // Destroy itself, after which the dialog compares equal to null as destroyed objects do.
        dialog.OnCloseButton();
        Assert.True(closed);
        Assert.True(dialog.GetComponent<Animator>().GetBool("Dismiss"));
        dialog.gameObject.SendMessage("Destroy");
        Assert.True(dialog == null);
        Assert.Empty(Object.FindObjectsOfType<Interstitial>());
    }

    [Fact]
    public void TextFollowsTheLocaleThenEnglishThenDownloadAndSoundStartsOff()
    {
        // With locale de, the first banner shows German text, the second falls back to English,
        // and the third has no text, so it shows Download.
        var bms = Start("demo_game", "de");
        bms.Show(Banner.Type.InterstitialRoulette, null, null, null);
        var dialog = Object.FindObjectsOfType<Interstitial>().Single();
        var text = dialog.transform.Find("Text").GetComponent<UnityEngine.UI.Text>();

        Assert.Equal("Erklimme den Turm!", text.text);
        dialog.OnRightArrow();
        Assert.Equal("Race your friends", text.text);
        dialog.OnRightArrow();
        Assert.Equal("Download", text.text);
        Assert.False(dialog.GetComponent<AudioSource>().isPlaying);

        bms.soundEnabled = true;
        dialog.OnRightArrow();
        Assert.True(dialog.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void CarouselHoldsOnlyCachedBannersAndHidesPagingForOne()
    {
        var config = Config(("a", "tower_portrait.png", "interstitial_roulette"), ("b", "missing.png", "interstitial_roulette"));
        // Removing a's English text leaves it with no text at all, and b's image is neither cached
        // nor fetched, so a is the only banner shown.
        Cache(config.Replace("<en>a</en>", ""), true, "tower_portrait.png");
        var bms = Start("demo_game");

        bms.Show(Banner.Type.InterstitialRoulette, null, null, null);

        Assert.False(File.Exists(Path.Combine(cacheFolder, "missing.png")));
        var root = Object.FindObjectsOfType<Interstitial>().Single().transform;
        Assert.Equal("Download", root.Find("Text").GetComponent<UnityEngine.UI.Text>().text);
        Assert.False(root.Find("LeftArrow").gameObject.activeSelf);
        Assert.False(root.Find("RightArrow").gameObject.activeSelf);
        Assert.False(root.Find("Crumbs").gameObject.activeSelf);
        Assert.Equal(1, root.Find("Crumbs").childCount);
    }

    [Fact]
    public void MoreGamesFillsSlotsInOrderAndHidesTheRest()
    {
        var bms = Start("demo_game");
        var other = new GameObject("Other canvas").AddComponent<Canvas>();
        var shown = 0;
        string clicked = null;

        bms.Show(Banner.Type.MoreGames, other, null, (_, _, _) => shown++, (id, _, _) => clicked = id);

        var gallery = Object.FindObjectsOfType<MoreGames>().Single();
        Assert.Same(other.transform, gallery.transform.parent);
        // The shown callback runs once per filled slot: two banners fill Button1 and Button2, and
        // Button3 is hidden.
        Assert.Equal(2, shown);
        Assert.Equal("Tower", gallery.transform.Find("Button1/Text").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(120, gallery.transform.Find("Button2").GetComponent<UnityEngine.UI.Image>().sprite.texture.width);
        Assert.False(gallery.transform.Find("Button3").gameObject.activeSelf);

        gallery.OnBanner2();
        Assert.Equal("racer-g", clicked);
        Assert.Contains("OpenURL: https://games.example/racer?from=gallery", m_log.ToString());
    }

    [Fact]
    public void ShowDoesNothingWhenTheTypeIsNotReady()
    {
        // The feeder has no data for this app and nothing is cached, so Show must neither call
        // back nor build a dialog.
        var bms = Start("unknown_game");
        var shown = false;

        bms.Show(Banner.Type.InterstitialRoulette, null, (_, _, _) => shown = true, null);

        Assert.False(shown);
        Assert.Empty(Object.FindObjectsOfType<Interstitial>());
    }
}
