// The engine's part: sets up the screen and a canvas, creates the packages' objects, calls what
// Unity would call (lifecycle, buttons, the animation event, OnValidate, OnDrawGizmos) and prints
// what a player or a developer would see.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NORTALOR;
using UnityEngine;
using ZSafeAreaHelper;
using Object = UnityEngine.Object;

/// <summary>
/// Every path through Main returns an exit code: 0 after a finished mode, 1 after printing the
/// usage line.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // FirstOrDefault gives null when there are no arguments, so that case falls to the usage
        // line. "banners" without an APP also falls through, because of its guard.
        switch (args.FirstOrDefault())
        {
            case "safearea":
                // Every argument after "safearea" is parsed with the invariant culture, so "60.5"
                // reads the same under any locale. A word that is not a number throws
                // FormatException and ends the program.
                SafeArea(args.Skip(1).Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray());
                return 0;
            case "banners" when args.Length > 1:
                // Only the exact word "on" turns sound on; "off" or any other word turns it off. A
                // missing fourth argument gives null, which leaves the sound setting untouched.
                Banners(args[1], args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] == "on" : null);
                return 0;
        }

        Console.WriteLine("usage: safearea [W H X Y SW SH [L R B T]] | banners APP [LOCALE] [on|off]");
        return 1;
    }

    private static void SafeArea(float[] args)
    {
        // Positions past the given arguments fall back, so any count of numbers works. For
        // example, with two numbers only the screen size changes and the rest keep their defaults.
        float Arg(int i, float fallback) => i < args.Length ? args[i] : fallback;
        // The cast truncates: 1080.7 becomes 1080.
        Screen.width = (int)Arg(0, 1080);
        Screen.height = (int)Arg(1, 1920);
        // This line must follow the two above, because the fallbacks for width and height read the
        // new Screen values. With no arguments on 1080x1920 the area is x 0, y 60, width 1080,
        // height 1740, leaving 60 pixels on one side and 1920 - 60 - 1740 = 120 on the other.
        Screen.safeArea = new Rect(Arg(2, 0), Arg(3, 60), Arg(4, Screen.width), Arg(5, Screen.height - 180));
        Console.WriteLine($"Screen {Screen.width}x{Screen.height}, safe area {Screen.safeArea}");

        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        // Anchors from 0 to 1 with a zero sizeDelta make its rect the canvas's own. The fields are
        // set before activation, so they are already in place when OnEnable runs.
        var stretched = Host.Add<SafeAreaContainer>("Stretched container", canvas.transform,
            rt => (rt.anchorMin, rt.anchorMax, rt.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero),
            ("m_hasLeftSafeArea", true), ("m_hasRightSafeArea", true), ("m_hasBottomSafeArea", true), ("m_hasTopSafeArea", true),
            ("m_minLeftMargin", 20f), ("m_minRightMargin", 20f));
        // Anchor and pivot both sit at bottom centre, so the fixed 600x120 bar grows up from the
        // canvas's bottom edge.
        var bar = Host.Add<SafeAreaContainer>("Bottom bar", canvas.transform,
            rt => (rt.anchorMin, rt.anchorMax, rt.pivot, rt.sizeDelta) = (new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(600, 120)),
            ("m_hasBottomSafeArea", true), ("m_minBottomMargin", 10f));
        // Both anchors at (0, 1) pin the separator to the top-left corner, and its sizeDelta is
        // left as created.
        var separator = Host.Add<SafeAreaSeparator>("Separator", canvas.transform,
            rt => (rt.anchorMin, rt.anchorMax) = (new Vector2(0, 1), new Vector2(0, 1)),
            ("m_hasLeftSafeArea", true), ("m_hasTopSafeArea", true), ("m_minHorisontalMargin", 16f), ("m_minVerticalMargin", 16f));
        // The new name replaces "Separator" on the GameObject; the printouts and gizmo lines show
        // the generated one.
        separator.name = Utils.GenerateName("Separator", true, false, false, true);

        // The array's order is the order of every printout below.
        Component[] parts = { stretched, bar, separator };
        Print("From Screen.safeArea:", parts);
        foreach (var part in parts)
        {
            DrawGizmos(part);
        }

        // The tester is added only after the first printout, so that printout reflects
        // Screen.safeArea alone. Offsets come from arguments 7 to 10, defaulting to 40, 40, 30 and
        // 90.
        var tester = Host.Add<SafeAreaTester>("Safe area tester", canvas.transform, null,
            ("m_leftSafeOffset", Arg(6, 40)), ("m_rightSafeOffset", Arg(7, 40)), ("m_bottomSafeOffset", Arg(8, 30)), ("m_topSafeOffset", Arg(9, 90)));
        // OnValidate goes to every component of the tester's object that declares it, as an
        // inspector edit would.
        tester.gameObject.SendMessage("OnValidate");
        Print($"From the tester's offsets {tester.safeAreaOffsets.left}, {tester.safeAreaOffsets.right}, {tester.safeAreaOffsets.bottom}, {tester.safeAreaOffsets.top} (left, right, bottom, top):", parts);
        DrawGizmos(tester);

        // The enabled setter goes through GameObject.Change, which sends OnDisable to the tester
        // before the next printout.
        tester.enabled = false;
        Print("Tester disabled, from Screen.safeArea again:", parts);
    }

    private static void Print(string title, Component[] parts)
    {
        Console.WriteLine(title);
        foreach (var part in parts)
        {
            var rt = (RectTransform)part.transform;
            // Find gives null when there is no "Content" child, and so does a part that is not a
            // container; either way the short line is printed.
            var content = part is SafeAreaContainer ? (RectTransform)rt.Find("Content") : null;
            Console.WriteLine(content == null
                ? $"  {part.name}: size {rt.rect.size}"
                : $"  {part.name}: size {rt.rect.size}; Content offsetMin {content.offsetMin}, offsetMax {content.offsetMax}, rect {content.rect}");
        }
    }

    private static void DrawGizmos(Component part)
    {
        // The list is cleared first so the counts cover only this part's OnDrawGizmos.
        Gizmos.lines.Clear();
        part.gameObject.SendMessage("OnDrawGizmos");
        // One entry per distinct colour, such as "4 lines RGBA(1.000, 0.000, 0.000, 1.000)".
        // Nothing follows the colon when no lines were drawn.
        Console.WriteLine($"  gizmos of {part.name}: " + string.Join(", ", Gizmos.lines.GroupBy(l => l.color).Select(g => $"{g.Count()} lines {g.Key}")));
    }

    private static void Banners(string app, string locale, bool? sound)
    {
        // This must be set before the cache folder is listed below, which reads this path.
        Application.temporaryCachePath = Path.Combine(Path.GetTempPath(), "bms-example");
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        var bms = Host.Add<BMS>("BMS", canvas.transform);
        bms.Initialize(BMS.ServerEnvironment.Demo, BMS.Store.AndroidGooglePlay, app);
        if (locale != null)
        {
            bms.locale = locale;
        }
        if (sound != null)
        {
            bms.soundEnabled = sound.Value;
        }

        Console.WriteLine($"locale {bms.locale}, sound {(bms.soundEnabled ? "on" : "off")}");
        // Readiness is reported before either Show call.
        Console.WriteLine($"ready: interstitial {bms.IsReadyToShow(Banner.Type.InterstitialRoulette)}, more games {bms.IsReadyToShow(Banner.Type.MoreGames)}");
        var cache = Path.Combine(Application.temporaryCachePath, "zeptobms");
        // Sorting the file names keeps the output stable between runs. "none" means the folder
        // does not exist.
        Console.WriteLine($"cache {cache}: " + (Directory.Exists(cache) ? string.Join(", ", Directory.GetFiles(cache).Select(Path.GetFileName).Order()) : "none"));

        System.Action onClose = () => Console.WriteLine("onClose");
        OnBannerSnown onShow = (id, advertiser, campaign) => Console.WriteLine($"onShow {id}, {advertiser}, {campaign}");
        OnBannerClicked onClick = (id, advertiser, campaign) => Console.WriteLine($"onClick {id}, {advertiser}, {campaign}");

        bms.Show(Banner.Type.InterstitialRoulette, onClose, onShow, onClick);
        // FindObjectsOfType only finds components on active objects in the scene. If Show created
        // no Interstitial, the whole block is skipped.
        var dialog = Object.FindObjectsOfType<Interstitial>().FirstOrDefault();
        if (dialog != null)
        {
            PrintInterstitial(dialog.transform);
            Console.WriteLine("> right arrow");
            // The printouts before and after show what the right arrow changed in text, sprite,
            // aspect and lit crumb.
            dialog.OnRightArrow();
            PrintInterstitial(dialog.transform);
            Console.WriteLine("> click through");
            dialog.OnClickThrough();
            Close(dialog, dialog.OnCloseButton);
        }

        bms.Show(Banner.Type.MoreGames, onClose, onShow, onClick);
        var gallery = Object.FindObjectsOfType<MoreGames>().FirstOrDefault();
        if (gallery != null)
        {
            // Slots are the children Button1 to Button3. An inactive slot is printed as hidden,
            // without its text or link.
            for (var i = 1; i <= 3; i++)
            {
                var slot = gallery.transform.Find($"Button{i}");
                Console.WriteLine(slot.gameObject.activeSelf
                    ? $"  slot {i}: \"{slot.Find("Text").GetComponent<UnityEngine.UI.Text>().text}\", link {Host.Get(gallery, $"m_link{i}")}"
                    : $"  slot {i}: hidden");
            }
            Console.WriteLine("> second banner");
            gallery.OnBanner2();
            Close(gallery, gallery.OnClose);
        }
    }

    private static void PrintInterstitial(Transform dialog)
    {
        var image = dialog.Find("Banner").GetComponent<UnityEngine.UI.Image>();
        var crumbs = dialog.Find("Crumbs");
        // A crumb counts as lit only when its alpha is exactly 1. For example, three crumbs with
        // only the first at alpha 1 print "shown, 3 with crumb 0 lit".
        var lit = Enumerable.Range(0, crumbs.childCount).Where(i => crumbs.GetChild(i).GetComponent<UnityEngine.UI.Image>().color.a == 1);
        // Only the LeftArrow child decides whether the arrows are reported as shown.
        Console.WriteLine($"  \"{dialog.Find("Text").GetComponent<UnityEngine.UI.Text>().text}\", sprite {image.sprite.texture.width}x{image.sprite.texture.height}, " +
            $"aspect {dialog.Find("Banner").GetComponent<UnityEngine.UI.AspectRatioFitter>().aspectRatio:F3}, arrows {(dialog.Find("LeftArrow").gameObject.activeSelf ? "shown" : "hidden")}, " +
            $"crumbs {(crumbs.gameObject.activeSelf ? $"shown, {crumbs.childCount} with crumb {string.Join(",", lit)} lit" : "hidden")}");
    }

    private static void Close(Component dialog, System.Action close)
    {
        Console.WriteLine("> close");
        close();
        // GetBool here reports whether SetTrigger("Dismiss") was called, since the Animator keeps
        // its triggers in a set. isPlaying turns true once Play was called.
        Console.WriteLine($"  Dismiss trigger {(dialog.GetComponent<Animator>().GetBool("Dismiss") ? "set" : "not set")}, click sound {(dialog.GetComponent<AudioSource>().isPlaying ? "played" : "silent")}");
        // Send looks only for parameterless instance methods, so this reaches the dialog's own
        // Destroy handler and never the static Object.Destroy(Object).
        dialog.gameObject.SendMessage("Destroy");
        // The overloaded == is true once the object was destroyed, so "removed" means the handler
        // destroyed the dialog's GameObject or this component.
        Console.WriteLine($"  after the Dismiss animation's Destroy event: {(dialog == null ? "removed" : "still open")}");
    }
}
