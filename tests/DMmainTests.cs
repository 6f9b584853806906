/*
 * Drives the main page through the Site fixture and asserts on the lines the host prints: "name:
 * text" for each shown named element, "name.Property: value" for a named show, and alert, navigate
 * and popup lines. Main sends actions to DMmain.html in this class's browser; site.Page loads
 * another page or URL, site.Login logs a user in first, and site.Edited runs actions against an
 * edited site file. Most checks match lines by prefix or membership, so output order counts only
 * where a test compares sequences or takes lines[0]. xUnit runs the classes of the "site"
 * collection one at a time.
 */
using System.Globalization;
using Xunit;

namespace DMsite.Tests;

[Collection("site")]
public class DMmainTests(Site site)
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test starts in a fresh browser; a test that
    /// needs a second user calls site.NewBrowser again.
    /// </summary>
    readonly string browser = site.NewBrowser();
    /// <summary>
    /// The line printed when the page loads itself again; a successful login or logout prints it, a
    /// failed login must not.
    /// </summary>
    const string Reload = "navigate: " + Site.Url + "DMmain.html";

    string[] Main(params string[] actions) => site.Main(browser, actions);
    /// <summary>
    /// Keeps "popup: " lines and returns their second space-separated word, so "popup: X Y" gives
    /// X.
    /// </summary>
    static string[] Popups(string[] lines) => lines.Where(l => l.StartsWith("popup: ")).Select(l => l.Split(' ')[1]).ToArray();

    [Fact]
    public void Opens_with_the_sites_data_the_first_course_and_the_months_picture()
    {
        // Both named shows dump every property of the images, and Source prints as the URI's
        // original string.
        string[] lines = Main("show", "show icon", "show icn");
        DateTime now = DateTime.Now;
        // One picture per month, indexed by Month - 1: in month 3 the icn source must end with
        // icn_ plus icons[2] and .png.
        string[] icons = ["newyear0101", "winter0201", "spring0301", "spring0401", "spring0501", "summer0601", "summer0701", "summer0801", "fall0901", "fall1001", "fall1101", "winter1201"];
        Assert.Equal("title: Jane Doe`s School Website", lines[0]);
        // A checked course shows "[x]" after its code and an unchecked one "[ ]"; username prints
        // empty because the host drops empty text parts.
        foreach (string shown in new[] { "teacher: Jane Doe", "school: Maplewood Secondary School", "phead: My Courses",
            "theme: Mathematics and English, grades 9 to 12", "month: " + new DateTimeFormatInfo().GetMonthName(now.Month) + " at Maplewood",
            "email: jdoe@maplewood.example", "cdate: " + now.DayOfWeek.ToString().Substring(0, 3) + now.ToString(", MMM dd"),
            "cls1: MTH-1W [x]", "cls2: ENG-2D [ ]", "thoughtt: Learning never exhausts the mind.", "thoughta: Leonardo da Vinci",
            "cpwd: Change Password", "username: ", "icon.Source: images/logo.png", "icn.Source: images/icn_" + icons[now.Month - 1] + ".png" })
        {
            Assert.Contains(shown, lines);
        }
        // A visitor who has not logged in sees no third course, no admin button and no error line.
        Assert.DoesNotContain(lines, l => l.StartsWith("cls3:") || l.StartsWith("admin:") || l.StartsWith("error"));
    }

    [Fact]
    public void Counts_the_hit_in_six_digits_and_fetches_a_thought_when_the_data_has_none()
    {
        // Substring(7) drops "cntrn: "; a value of 000041 parses to 41, and the next load must
        // print 000042, six digits with leading zeros.
        int first = int.Parse(Main("show").Single(l => l.StartsWith("cntrn: ")).Substring(7));
        Assert.Contains("cntrn: " + (first + 1).ToString("000000"), Main("show"));
        string[] lines = site.Edited("DMmain.xml", NoThought, () => Main("show"));
        // The fetched thought is rebuilt as text^author, which must equal a whole line of
        // thoughts.txt.
        string thought = lines.Single(l => l.StartsWith("thoughtt: ")).Substring(10) + "^" + lines.Single(l => l.StartsWith("thoughta: ")).Substring(10);
        Assert.Contains(thought, File.ReadAllLines(Path.Combine(site.Folder, "thoughts.txt")));
    }

    /// <summary>
    /// Empties the quote and author elements by their exact text, so the page has no thought of its
    /// own and must fetch one.
    /// </summary>
    static string NoThought(string xml) =>
        xml.Replace("<qt>Learning never exhausts the mind.</qt>", "<qt></qt>").Replace("<auth>Leonardo da Vinci</auth>", "<auth></auth>");

    [Fact]
    public void A_missing_data_or_class_file_is_no_error_and_fails_the_login_with_a_message()
    {
        // Loaded from a subfolder URL, the page must print no error line.
        Assert.DoesNotContain(site.Page("DMmainSA", "MTH1W/DMmain.html", browser, "show"), l => l.StartsWith("error: "));
        // With the first course renamed to a code that has no class data, an otherwise correct
        // student login must end in LOGIN ERROR!.
        string[] lines = site.Edited("DMmain.xml", xml => xml.Replace("MTH-1W", "MTH-9Z"),
            () => Main("click login", "type usr jsmith", "type pwd apple", "click submit", "show username"));
        Assert.Contains("username.Text: LOGIN ERROR!", lines);
    }

    [Fact]
    public void Remembers_the_chosen_course_unless_the_url_names_one()
    {
        // The chosen course stays with this browser across loads; a query index counted from 0
        // overrides it, and ?1 picks the second course even in a fresh browser.
        Main("click cls2");
        Assert.Contains("cls2: ENG-2D [x]", Main("show"));
        Assert.Contains("cls1: MTH-1W [x]", site.Page("DMmainSA", "DMmain.html?0", browser, "show"));
        Assert.Contains("cls2: ENG-2D [x]", site.Page("DMmainSA", "DMmain.html?1", site.NewBrowser(), "show"));
    }

    [Fact]
    public void A_student_logs_in_with_enter_is_logged_and_greeted_by_name()
    {
        // Enter in usr and then in pwd logs in without clicking submit; the reload line, the full
        // name and a greeting follow.
        string[] lines = Main("click login", "type usr jsmith", "key usr Enter", "type pwd apple", "key pwd Enter", "show");
        Assert.Contains(Reload, lines);
        Assert.Contains("username: John Smith", lines);
        Assert.Contains(lines, l => l.StartsWith("greet: Good ") && l.EndsWith("!"));
        // The server's log line ends with the course code without its hyphen and the user name.
        Assert.Contains(File.ReadAllLines(Path.Combine(site.State, "log")), l => l.EndsWith("c=MTH1W u=jsmith"));
    }

    [Theory]
    [InlineData("jsmith", "wrong", "")]
    [InlineData("nobody", "apple", "LOGIN ERROR!")]
    [InlineData("jsmith", "", "")]
    public void A_failed_login_stays_on_the_page(string user, string password, string shown)
    {
        // An empty password leaves "type pwd " with a trailing space; the host trims the line, so
        // the action has two words and sets the password to empty.
        string[] lines = Main("click login", "type usr " + user, "type pwd " + password, "click submit", "show username");
        Assert.DoesNotContain(Reload, lines);
        // A wrong or empty password leaves username empty; only an unknown user shows LOGIN
        // ERROR!.
        Assert.Contains("username.Text: " + shown, lines);
    }

    [Fact]
    public void The_teacher_logs_in_to_admin_and_view_log_and_opens_no_marks()
    {
        site.Login(browser, "jdoe", "teach123");
        // For the teacher, BTNmarks and BTNprogress open nothing; only admin opens a popup, with
        // the user and v=2 in its query.
        string[] lines = Main("show", "click BTNmarks", "click BTNprogress", "click admin");
        Assert.Contains("username: Jane Doe", lines);
        Assert.Contains("admin: Admin", lines);
        Assert.Contains("vlog: View Log", lines);
        Assert.DoesNotContain(lines, l => l.StartsWith("cpwd:"));
        Assert.Equal(["admin/DMadmin.htm?t=jdoe&v=2"], Popups(lines));
    }

    [Fact]
    public void Logout_clears_the_user_and_reloads()
    {
        site.Login(browser, "jsmith", "apple");
        string[] lines = Main("click logout", "show username");
        // Skip(1) passes over the first printed line; the logout alert must come right before the
        // reload.
        Assert.Equal(["alert: Current user is about to logout.", Reload], lines.Skip(1).Take(2));
        Assert.Contains("username.Text: ", lines);
    }

    [Fact]
    public void Course_buttons_open_their_pages_in_popups_but_not_empty_or_hash_links()
    {
        // Ten clicks give seven popups: BTMcorrections, cls2 and the second course's BTNoutline
        // add none.
        string[] lines = Main("click BTNoutline", "click BTNhomework", "click BTMcorrections", "click BTNlinks", "click BTNav",
            "click BTNmarks", "click BTNprogress", "click cls2", "click BTNoutline", "click BTNav");
        // Media buttons open the player page with the file and a size in the query; the marks and
        // progress pages get the course code.
        Assert.Equal(["MTH1W/outline.htm", "MTH1W/homework.htm?week=14&unit=3", "MTH1W/links.htm", "mpv2.htm?me=media/lesson1.wmv&h=318&w=400&a=1",
            "DMmarksRpt.html?MTH1W", "ralrazo.html?MTH1W", "mpv2.htm?me=media/poem.mp3&h=224&w=320&a=1"], Popups(lines));
    }

    [Fact]
    public void Audio_video_that_is_no_media_file_opens_in_the_window()
    {
        // When the audio/video link is not a media file, the window navigates to it instead of
        // opening the player.
        Assert.Contains("navigate: " + Site.Url + "ENG2D/reading.htm",
            site.Edited("DMmain.xml", xml => xml.Replace("media/poem.mp3", "ENG2D/reading.htm"), () => Main("click cls2", "click BTNav")));
    }

    [Fact]
    public void Hovering_shows_the_buttons_notes_in_place_of_the_thought()
    {
        // Only ".Text: " lines of thought elements are compared: entering BTNlinks shows its two
        // notes, leaving restores the quote; the full show after entering BTNmarks fills blndate
        // and blndesc.
        string[] lines = Main("enter BTNlinks", "show thoughtt", "show thoughta", "leave BTNlinks", "show thoughtt", "enter BTNmarks", "show");
        Assert.Equal(["thoughtt.Text: Practice sites", "thoughta.Text: Fractions and ratios", "thoughtt.Text: Learning never exhausts the mind."],
            lines.Where(l => l.StartsWith("thought") && l.Contains(".Text: ")));
        Assert.Contains("blndate: 2026-11-20", lines);
        Assert.Contains("blndesc: Unit 2 Test marked ", lines);
    }

    [Fact]
    public void Email_opens_mail_to_the_teacher()
    {
        Assert.Contains("navigate: mailto:jdoe@maplewood.example", Main("click email"));
    }

    [Fact]
    public void View_log_shows_the_decrypted_logins_and_the_close_box_hides_it()
    {
        // A student logs in from another browser first, so the log holds an entry to find.
        site.Login(site.NewBrowser(), "jsmith", "apple");
        site.Login(browser, "jdoe", "teach123");
        string[] lines = Main("click vlog", "show", "click vlexit", "show");
        string log = lines.First(l => l.StartsWith("vlogt: "));
        Assert.Contains("c=MTH1W u=jsmith", log);
        // vlexit hides the box, so only the first show prints vlogt.
        Assert.Equal(1, lines.Count(l => l.StartsWith("vlogt: ")));

        // neither a site without a counter nor a failed thought download keeps it shut
        Func<string, string>[] edits = [xml => xml.Replace("<cntr>" + Site.Url + "counter</cntr>", "<cntr></cntr>"),
            xml => NoThought(xml).Replace(Site.Url + "thought<", Site.Url + "nothought<")];
        // The second edit also points the thought URL elsewhere, so that download fails.
        foreach (Func<string, string> edit in edits)
        {
            lines = site.Edited("DMmain.xml", edit, () => Main("click vlog", "show"));
            Assert.DoesNotContain(lines, l => l.StartsWith("error: "));
            Assert.Contains(lines, l => l.StartsWith("vlogt: ") && l.Contains("c=MTH1W u=jsmith"));
        }
    }

    [Fact]
    public void Change_password_opens_beside_the_password_service()
    {
        // Unlike the course popups, this one is an absolute URL under the site root, with the
        // course code as query.
        Assert.Equal([Site.Url + "DMcpwd.htm?MTH1W"], Popups(Main("click cpwd")));
    }
}
