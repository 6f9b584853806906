/*
 * Checks the graph page, ralrazo.html with a class code, after site.Login as various students: the
 * title, mark, class line and point lists for the final exam, a chosen test or the term, the
 * category boxes and their lines, the login and logout buttons, the absent panel and the refusals.
 * Graph loads the MTH1W page in this test's browser; logging in again in the same browser switches
 * the user for the next load.
 */
using Xunit;

namespace DMsite.Tests;

[Collection("site")]
public class RalrazoTests(Site site)
{
    readonly string browser = site.NewBrowser();

    string[] Graph(params string[] actions) => site.Page("ralrazo", "ralrazo.html?MTH1W", browser, actions);
    /// <summary>
    /// Takes the last line for the name, so after several shows the latest wins; gives null when
    /// the element was not printed, as with a hidden one.
    /// </summary>
    static string Shown(string[] lines, string name) => lines.LastOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);

    [Fact]
    public void Opens_on_the_final_exam_or_else_the_latest_test_against_the_class()
    {
        site.Login(browser, "jsmith", "apple");
        string[] lines = Graph("show");
        // The title keeps the page's repeated spaces after each label.
        Assert.Equal("CLASS:   MTH-1W Instructor:   Jane Doe Final Exam:   (30%) of Final Mark", Shown(lines, "ttl"));
        Assert.Equal("75", Shown(lines, "mm"));
        // Polyline points print as x,y pairs joined by spaces; here there are two points, at x 20
        // and 220.
        Assert.Equal("20,130 220,154", Shown(lines, "mpl"));
        Assert.NotNull(Shown(lines, "mym"));
        Assert.NotNull(Shown(lines, "mmed"));
        // A Line prints its two end points: a level line at y 142 from x 0 to 620.
        Assert.Equal("0,142 620,142", Shown(lines, "ml"));

        site.Login(browser, "mlee", "pear");
        lines = Graph("show");
        // With no final exam mark the latest test is graphed, here with three points 133 apart.
        Assert.Equal("CLASS:   MTH-1W Instructor:   Jane Doe Test 3:   Assignment 3", Shown(lines, "ttl"));
        Assert.Equal("88", Shown(lines, "mm"));
        Assert.Equal("20,104 153,124 286,148", Shown(lines, "mpl"));
    }

    [Fact]
    public void Test_lists_the_tests_and_graphs_the_chosen_one_or_the_only_one_at_once()
    {
        site.Login(browser, "jsmith", "apple");
        // Selecting index 0 graphs Quiz 1 as Test 1 and removes the list, so lbtest prints only in
        // the first show.
        string[] lines = Graph("click btntest", "show", "select lbtest 0", "show");
        Assert.Equal("Quiz 1 | Quiz 2 | Quiz 3 | Unit 1 Test | Assignment 1 | Quiz 4 | Quiz 5 | Quiz 6 | Unit 2 Test | Assignment 2 | Quiz 7 | Quiz 8 | Quiz 9 | Unit 3 Test | Assignment 3 | Final Exam", Shown(lines, "lbtest"));
        Assert.Equal("CLASS:   MTH-1W Instructor:   Jane Doe Test 1:   Quiz 1", Shown(lines, "ttl"));
        Assert.Equal("74", Shown(lines, "mm"));
        Assert.Equal(1, lines.Count(l => l.StartsWith("lbtest: ")));

        site.Login(browser, "arivera", "plum", secondCourse: true);
        // With a single test in the class, btntest graphs it at once and no list is printed.
        lines = site.Page("ralrazo", "ralrazo.html?ENG2D", browser, "click btntest", "show");
        Assert.Equal("CLASS:   ENG-2D Instructor:   Jane Doe Test 1:   Essay 1", Shown(lines, "ttl"));
        Assert.Null(Shown(lines, "lbtest"));
    }

    [Fact]
    public void Term_graphs_the_term_marks_with_their_weights()
    {
        site.Login(browser, "jsmith", "apple");
        string[] lines = Graph("click btnterm", "show");
        Assert.Equal("CLASS:   MTH-1W Instructor:   Jane Doe Term:   (70%) of Final Mark - knowledge(25%) application(25%) communication(25%) thinking(25%)", Shown(lines, "ttl"));
        Assert.Equal("78", Shown(lines, "mm"));
        Assert.Equal(4, Shown(lines, "mpl").Split(' ').Length);

        site.Login(browser, "arivera", "plum", secondCourse: true);
        lines = site.Page("ralrazo", "ralrazo.html?ENG2D", browser, "click btnterm", "show");
        Assert.DoesNotContain(lines, l => l.StartsWith("error: "));
        // The second course's term graph must draw three points without an error line.
        Assert.Equal("20,100 153,116 286,131", Shown(lines, "mpl"));
    }

    [Fact]
    public void The_median_marker_is_on_the_middle_mark()
    {
        site.Login(browser, "arivera", "plum", secondCourse: true);
        // The median marker's margin must place it at the middle mark's position.
        Assert.Contains("mmed.Margin: 149,112,0,0", site.Page("ralrazo", "ralrazo.html?ENG2D", browser, "show mmed"));
    }

    [Fact]
    public void Category_boxes_show_and_hide_their_line_where_the_class_weighs_them()
    {
        site.Login(browser, "jsmith", "apple");
        string[] lines = Graph("show", "click kchk1", "show", "click kchk1", "show");
        // Each full show starts with the root, LayoutRoot, because the host lists the root first;
        // splitting on its line gives one piece per show.
        string[][] shows = string.Join("\n", lines).Split("\nLayoutRoot: ").Select(s => s.Split('\n')).ToArray();
        Assert.Equal(["Knowledge (K) [ ]", "Knowledge (K) [x]", "Knowledge (K) [ ]"], shows.Select(s => Shown(s, "kchk1")));
        // kpl exists only while kchk1 is checked, and the lgnk legend follows it the same way.
        Assert.Equal([null, "20,132 220,156", null], shows.Select(s => Shown(s, "kpl")));
        Assert.Equal([null, " K", null], shows.Select(s => Shown(s, "lgnk")));
        Assert.Equal("Thinking (T) [ ]", Shown(lines, "tchk1"));

        // a category the student has no mark in keeps its box, and the other categories theirs
        lines = site.Edited("MTH1W/bwteach.xml", xml => xml.Replace("<desc>Quiz 1</desc><k>73</k><a>74</a>", "<desc>Quiz 1</desc><k>73</k><a></a>"),
            () => Graph("click btntest", "select lbtest 0", "show"));
        Assert.Equal("Knowledge (K) [ ]", Shown(lines, "kchk1"));
        Assert.Equal("Application (A) [ ]", Shown(lines, "achk1"));

        site.Login(browser, "arivera", "plum", secondCourse: true);
        lines = site.Page("ralrazo", "ralrazo.html?ENG2D", browser, "show");
        // In the second course the communication box shows and the thinking one does not.
        Assert.NotNull(Shown(lines, "cchk1"));
        Assert.Null(Shown(lines, "tchk1"));
    }

    [Fact]
    public void Logout_forgets_the_user_and_login_puts_the_graph_away()
    {
        site.Login(browser, "jsmith", "apple");
        string[] lines = Graph("click btnlogout", "show");
        // Logout disables the test and term buttons and removes the mark; the next load asks for a
        // login again.
        Assert.Equal("Test (disabled)", Shown(lines, "btntest"));
        Assert.Equal("Term (disabled)", Shown(lines, "btnterm"));
        Assert.Null(Shown(lines, "mm"));
        Assert.Equal("alert: You need to login to the system first.", Graph("show")[0]);

        site.Login(browser, "jsmith", "apple");
        // After a fresh login, clicking btnlogin disables both login and logout and hides gr.
        lines = Graph("click btnlogin", "show");
        Assert.Equal("Login (disabled)", Shown(lines, "btnlogin"));
        Assert.Equal("Logout (disabled)", Shown(lines, "btnlogout"));
        Assert.Null(Shown(lines, "gr"));
    }

    [Fact]
    public void A_student_without_a_mark_sees_the_absent_panel()
    {
        // A student with no mark sees absentp; one with marks does not.
        site.Login(browser, "tnguyen", "kiwi");
        Assert.NotNull(Shown(Graph("show"), "absentp"));
        site.Login(browser, "mlee", "pear");
        Assert.Null(Shown(Graph("show"), "absentp"));

        site.Login(browser, "jsmith", "apple");
        // Emptying the student's final exam element must show the absent panel without an error.
        string[] lines = site.Edited("MTH1W/bwteach.xml", xml => xml.Replace("<exam><k>62</k><a>64</a><c>61</c><t>65</t><m>63</m></exam>", "<exam />"), () => Graph("show"));
        Assert.DoesNotContain(lines, l => l.StartsWith("error: "));
        Assert.NotNull(Shown(lines, "absentp"));
    }

    [Theory]
    [InlineData(false, "MTH1W", "alert: You need to login to the system first.")]
    [InlineData(true, "ENG2D", "alert: You need to login to the system first.")]
    [InlineData(true, "NOCLASS", "alert: Invalid class ID.")]
    [InlineData(true, "", "alert: Invalid class ID.")]
    public void Refuses_without_a_login_or_a_readable_class(bool loggedIn, string classId, string alert)
    {
        if (loggedIn) { site.Login(browser, "jsmith", "apple"); }
        string[] lines = site.Page("ralrazo", "ralrazo.html?" + classId, browser, "show");
        // The same refusal cases as the marks report: the alert comes first and Test stays
        // disabled.
        Assert.Equal(alert, lines[0]);
        Assert.Equal("Test (disabled)", Shown(lines, "btntest"));
    }
}
