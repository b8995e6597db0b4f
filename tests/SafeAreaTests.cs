/*
 * Checks the safe-area components on a canvas whose screen and safe area each test sets. The tests
 * cover how far a container insets its Content child, how a separator sizes itself, how tester
 * offsets replace the device insets, and what the gizmos draw. An enabled side takes the larger of
 * its inset and its minimum margin, and a disabled side takes only its margin.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZSafeAreaHelper;

public class SafeAreaTests : EngineTest
{
    // Insets: left 44, right 34, bottom 30, top 100.
    private static readonly Rect s_safeArea = new Rect(44, 30, 922, 1870);

    private static RectTransform Content(SafeAreaContainer container) => (RectTransform)container.transform.Find("Content");

    [Fact]
    public void ContainerInsetsItsContentByTheLargerOfMarginAndEnabledInset()
    {
        var canvas = NewCanvas(1000, 2000, s_safeArea);
        var container = Host.Add<SafeAreaContainer>("Container", canvas.transform, Stretch,
            ("m_hasLeftSafeArea", true), ("m_hasBottomSafeArea", true), ("m_hasTopSafeArea", true),
            ("m_minLeftMargin", 20f), ("m_minRightMargin", 10f), ("m_minBottomMargin", 50f));

        var content = Content(container);
        // Left max(44, 20) = 44, bottom max(30, 50) = 50, right disabled so margin 10, top 100;
        // the content is 1000 − 44 − 10 = 946 wide and 2000 − 50 − 100 = 1850 high.
        Assert.Equal(new Vector2(44, 50), content.offsetMin);
        Assert.Equal(new Vector2(-10, -100), content.offsetMax);
        Assert.Equal(new Vector2(946, 1850), content.rect.size);
    }

    [Fact]
    public void InsetsAreScaledToTheLocalUnitsOfAScaledCanvasChild()
    {
        // The 88-pixel left inset falls under a child scaled by 2, so the content is inset 44
        // local units.
        var canvas = NewCanvas(1000, 2000, new Rect(88, 0, 912, 2000));
        var scaled = new GameObject("Scaled").AddComponent<RectTransform>();
        scaled.SetParent(canvas.transform);
        Stretch(scaled);
        scaled.localScale = new Vector3(2, 2, 1);
        var container = Host.Add<SafeAreaContainer>("Container", scaled, Stretch, ("m_hasLeftSafeArea", true));

        Assert.Equal(44, Content(container).offsetMin.x);
    }

    [Fact]
    public void FixedAnchorContainerGrowsAroundItsContentOnEveryPass()
    {
        var canvas = NewCanvas(1000, 2000, new Rect(0, 60, 1000, 1940));
        var container = Host.Add<SafeAreaContainer>("Bar", canvas.transform,
            rt => (rt.anchorMin, rt.anchorMax, rt.pivot, rt.sizeDelta) = (new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(600, 120)),
            ("m_hasBottomSafeArea", true));
        var rect = (RectTransform)container.transform;
        // The bar keeps 120 for content and grows by the 60-pixel bottom inset to 180. A second
        // pass must not add the inset again, and a 20-pixel inset brings it to 140.
        Assert.Equal(new Vector2(600, 180), rect.rect.size);

        container.SetDirty();
        Assert.Equal(new Vector2(600, 180), rect.rect.size);

        Screen.safeArea = new Rect(0, 20, 1000, 1980);
        container.SetDirty();
        Assert.Equal(new Vector2(600, 140), rect.rect.size);
        Assert.Equal(new Vector2(600, 120), Content(container).rect.size);
    }

    [Fact]
    public void SeparatorSumsEnabledInsetsPerAxisRaisedToTheMargins()
    {
        var canvas = NewCanvas(1000, 2000, s_safeArea);
        var separator = Host.Add<SafeAreaSeparator>("Separator", canvas.transform, null,
            ("m_hasLeftSafeArea", true), ("m_hasRightSafeArea", true), ("m_hasBottomSafeArea", true), ("m_minVerticalMargin", 50f));

        // Width sums left 44 and right 34 to 78; height takes only the enabled bottom 30, raised
        // to the 50 margin.
        Assert.Equal(78, separator.minWidth);
        Assert.Equal(78, separator.preferredWidth);
        Assert.Equal(50, separator.preferredHeight);
        Assert.Equal(new Vector2(78, 50), ((RectTransform)separator.transform).rect.size);
    }

    [Fact]
    public void TesterOffsetsMoveContentUntilTheTesterIsDisabled()
    {
        var canvas = NewCanvas(1000, 2000, s_safeArea);
        var container = Host.Add<SafeAreaContainer>("Container", canvas.transform, Stretch, ("m_hasLeftSafeArea", true));
        var tester = Host.Add<SafeAreaTester>("Tester", canvas.transform, null, ("m_leftSafeOffset", 10f));

        // OnValidate applies the tester's offset, so the left inset becomes 10 instead of the
        // device's 44 until the tester is disabled.
        tester.gameObject.SendMessage("OnValidate");
        Assert.Equal(10, Content(container).offsetMin.x);

        tester.enabled = false;
        Assert.Equal(44, Content(container).offsetMin.x);
    }

    [Fact]
    public void GizmosDrawRectsAndHatchOnlyOutsideTheSafeRect()
    {
        var canvas = NewCanvas(1000, 2000, s_safeArea);
        var container = Host.Add<SafeAreaContainer>("Container", canvas.transform, Stretch,
            ("m_hasLeftSafeArea", true), ("m_hasRightSafeArea", true), ("m_hasBottomSafeArea", true), ("m_hasTopSafeArea", true));

        container.gameObject.SendMessage("OnDrawGizmos");
        Assert.Equal(4, Gizmos.lines.Count(l => l.color.Equals(Color.red)));
        Assert.Equal(4, Gizmos.lines.Count(l => l.color.Equals(Color.green)));
        // Half-transparent lines are the hatch. Eleven points along each must lie on the screen
        // and not inside the safe rect, with 0.01 slack for rounding.
        var hatch = Gizmos.lines.Where(l => l.color.a == 0.5f).ToList();
        Assert.NotEmpty(hatch);
        foreach (var (from, to, _) in hatch)
        {
            foreach (var p in Enumerable.Range(0, 11).Select(k => (Vector2)from + ((Vector2)to - from) * (k / 10f)))
            {
                Assert.InRange(p.x, -0.01f, 1000.01f);
                Assert.InRange(p.y, -0.01f, 2000.01f);
                Assert.False(p.x > 44.01f && p.x < 965.99f && p.y > 30.01f && p.y < 1899.99f, $"{p} is in the safe rect");
            }
        }

        Gizmos.lines.Clear();
        // When the safe rect equals the outer rect, there is nothing left to hatch.
        Utils.DrawSafeAreaGrid(s_safeArea, s_safeArea, 45);
        Assert.Empty(Gizmos.lines);
    }

    [Fact]
    public void GeneratedNameListsEnabledSides()
    {
        // Only sides whose flag is set are named, and the base name stands alone when none is.
        Assert.Equal("Separator (left, top)", Utils.GenerateName("Separator", true, false, false, true));
        Assert.Equal("Separator", Utils.GenerateName("Separator", false, false, false, false));
    }
}
