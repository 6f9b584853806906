/*
 * Checks the marks report page, loaded through site.Page as DMmarksRpt.html with the class code as
 * query, mostly after site.Login in this test's browser: the student's names, category weights,
 * marks and summary percentages, hidden unweighted categories, refusals whose alert is the first
 * printed line, and paging.
 */
using System.Globalization;
using Xunit;

namespace DMsite.Tests;

[Collection("site")]
public class DMmarksRptTests(Site site)
{
    readonly string browser = site.NewBrowser();

    string[] Report(string classId, params string[] actions) => site.Page("DMmarksRpt", "DMmarksRpt.html?" + classId, browser, actions);

    [Fact]
    public void Reports_the_logged_in_students_tests_term_exam_and_final_mark()
    {
        site.Login(browser, "jsmith", "apple");
        string[] lines = Report("MTH1W", "show", "show bm");
        foreach (string shown in new[] { "ln: Smith", "fn: , John", "cl: MTH-1W", "tfn: Jane", "tln: Doe", "hk: knowledge (25%)", "ht: thinking (25%)",
            "Desc: Quiz 1", "bk: 73", "bm: 74", "Desc: Assignment 3" })
        {
            Assert.Contains(shown, lines);
        }
        // The rpt1 text is split into words; those ending in % are the three summary percentages,
        // in order.
        Assert.Equal(["78%", "81%", "76%"], lines.Single(l => l.StartsWith("rpt1: ")).Split(' ').Where(w => w.EndsWith('%')));
        // Length > 7 skips hDesc rows with empty text; six headings remain, the tests and then
        // term and final.
        Assert.Equal(["Test 1 (30%) of Term Mark", "Test 2 (30%) of Term Mark", "Test 3 (40%) of Term Mark", "Term (70%) of Final Mark", "Final Exam (30%) of Final Mark", "Final Mark"],
            lines.Where(l => l.StartsWith("hDesc: ") && l.Length > 7).Select(l => l.Substring(7)));
        Assert.Equal(["Term", "Final Exam", "Final Mark"], lines.Where(l => l.StartsWith("Desc: ")).Skip(15).Select(l => l.Substring(6)));
        // "show bm" dumps every element named bm; a cell without a background prints empty, as
        // Convert.ToString of null gives an empty string.
        string[] cells = lines.Where(l => l.StartsWith("bm.Background: ")).ToArray();
        Assert.Equal(["bm.Background: #FFE3DFC4"], cells.Where(c => c != "bm.Background: "));
        // Only one bm cell is shaded, and it is the last.
        Assert.Equal("bm.Background: #FFE3DFC4", cells.Last());
    }

    [Fact]
    public void Categories_without_a_weight_are_hidden()
    {
        site.Login(browser, "arivera", "plum", secondCourse: true);
        string[] lines = Report("ENG2D", "show");
        Assert.Contains("hk: knowledge (30%)", lines);
        Assert.Contains("bc: 82", lines);
        // && binds before ||: any bt line fails, and an ht line fails only if it has text.
        Assert.DoesNotContain(lines, l => l.StartsWith("bt:") || l.StartsWith("ht: ") && l != "ht: ");
    }

    [Theory]
    [InlineData(false, "MTH1W", "alert: You need to login to the system first.")]
    [InlineData(true, "ENG2D", "alert: You need to login to the system first.")]
    [InlineData(true, "NOCLASS", "alert: Invalid class ID.")]
    [InlineData(true, "", "alert: Invalid class ID.")]
    public void Refuses_without_a_login_or_a_readable_class(bool loggedIn, string classId, string alert)
    {
        if (loggedIn) { site.Login(browser, "jsmith", "apple"); }
        string[] lines = Report(classId, "show");
        Assert.Equal(alert, lines[0]);
        // The host appends (disabled) to a disabled control, so paging stays off.
        Assert.Contains("PgUp: Page Up (disabled)", lines);
        Assert.DoesNotContain(lines, l => l.StartsWith("ln:"));
    }

    [Fact]
    public void Page_down_and_up_scroll_by_one_view_within_the_report()
    {
        site.Login(browser, "jsmith", "apple");
        string[] lines = Report("MTH1W", "click PgDn", "show sv", "click PgDn", "show sv", "click PgUp", "show sv");
        double Value(string name) => double.Parse(lines.First(l => l.StartsWith("sv." + name + ": ")).Split(' ')[1], CultureInfo.InvariantCulture);
        double extent = Value("ScrollableHeight");
        Assert.True(extent > 420);
        double[] offsets = lines.Where(l => l.StartsWith("sv.VerticalOffset: ")).Select(l => double.Parse(l.Split(' ')[1], CultureInfo.InvariantCulture)).ToArray();
        // Each page step is 420, clamped to the scrollable height: with a height of 600 the
        // offsets are 420, 600 and then 180.
        Assert.Equal([420, Math.Min(840, extent), Math.Min(840, extent) - 420], offsets);
    }
}
