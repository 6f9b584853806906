/*
 * Runs a Silverlight school page: it loads an encrypted XML settings file, fills in up to six
 * course buttons, header texts, a quote, pictures, a monthly icon and an optional visit counter,
 * then serves button clicks by opening pop-up windows through a host-page script function named
 * doPopup. One WebClient is shared by every request, and the dcode field tells
 * wc_DownloadStringCompleted which reply it is handling, so each caller sets dcode just before
 * starting a download. The parsed settings in doc feed almost every later handler, together with
 * classndx, the index of the selected course. A login reads a per-class roster into doc2, saves
 * the user's id and name in site isolated storage and reloads the page.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Browser;
using System.IO.IsolatedStorage;
using System.Globalization;


namespace DMmainSA
{
    public partial class Page : UserControl
    {
        /// <summary>
        /// Selects the branch of wc_DownloadStringCompleted: 1 main settings, 0 login roster, 2
        /// counter, 3 login log, 4 log view, 5 quote download, -1 idle. It starts at 1 because the
        /// constructor's first download is the settings file.
        /// </summary>
        private int dcode = 1;
        /// <summary>
        /// Also used as a folder name for bwteach.txt, in the log query string and in the
        /// password-change page query.
        /// </summary>
        private string classid; // id of class
        /// <summary>
        /// Zero-based position of the selected course among the course elements; each button
        /// handler reads element "b" of that course.
        /// </summary>
        private int classndx; // index into class array
        /// <summary>
        /// Overwritten from the courses "t" attribute when the settings load.
        /// </summary>
        private string termno = "1";
        /// <summary>
        /// submit_Click compares the typed user id with this to decide whether to check the course
        /// password instead of a roster entry.
        /// </summary>
        private string tid; // teacher id
        /// <summary>
        /// Read from the "em" element; used both as the shown address and in the mailto link.
        /// </summary>
        private string em; // teacher email
        /// <summary>
        /// Saved quote text and author, so the mouse-leave handlers can put them back after a
        /// button description has replaced them.
        /// </summary>
        private string glbqt;
        private string glbauth;
        /// <summary>
        /// Shared by every download; WebClient runs one request at a time, so callers either check
        /// IsBusy or wait for dcode -1 before starting another.
        /// </summary>
        private WebClient wc = new WebClient();
        /// <summary>
        /// doc holds the decrypted main settings; doc2 holds the decrypted login roster and stays
        /// null until a login attempt loads it.
        /// </summary>
        XDocument doc;
        XDocument doc2;

        /// <summary>
        /// Application settings keep the last selected course under "curclass"; site settings keep
        /// the signed-in user's id and display name.
        /// </summary>
        IsolatedStorageSettings apps =IsolatedStorageSettings.ApplicationSettings;
        // isolated storage id : bwusername
        IsolatedStorageSettings siteSettings = IsolatedStorageSettings.SiteSettings;
        /// <summary>
        /// Builds the page, greets a returning user and starts the first download of the settings
        /// file.
        /// </summary>
        public Page()
        {
            InitializeComponent();
            // Shows a dot for each typed password character.
            this.pwd.PasswordChar = '●'; 
            // Reading a missing key from isolated storage settings throws, so a first visit falls
            // into the empty catch and the default greeting stays.
            try
            {
                if (siteSettings["bwusername"].ToString() != "")
                {
                    greet.Text = greeting();
                    username.Text = siteSettings["bwusername"].ToString();
                }
            }
            catch
            {

            }
            // Handlers are attached before the first request so its completion is not missed.
            wc.DownloadStringCompleted +=
                new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            wc.OpenReadCompleted +=
                new OpenReadCompletedEventHandler(this.wc_OpenReadCompleted);
            // retrieve data
            System.Random rand1 = new System.Random();
            // A random number in 0..999999 is added as a query string, for example
            // "DMmain.txt?523401", so the browser fetches a fresh copy instead of a cached one.
            int rannbr1 = rand1.Next(0, 1000000);
            string addno1 = rannbr1.ToString(); 
            wc.DownloadStringAsync(new Uri("DMmain.txt" + "?" + addno1, UriKind.Relative));

        }
        /// <summary>
        /// Picks the time-of-day word from the local hour: before 12 is morning, 12 to 17
        /// afternoon, 18 and later evening; at 14:00 the result is "Good afternoon!".
        /// </summary>
        private  string greeting()
        {
            int thishr = DateTime.Now.Hour;
            string dayt = "";
            if (thishr < 12)
            {
                dayt = "morning";
            }
            else if (thishr < 18)
            {
                dayt = "afternoon";
            }
            else
            {
                dayt = "evening";
            }
            return "Good " + dayt + "!";
        }
        /// <summary>
        /// Escapes a string for use inside a single-quoted JavaScript literal passed to Eval.
        /// Backslashes are doubled first so the backslashes added for quotes and line breaks are
        /// not doubled again; "O'Neil" becomes "O\'Neil". Null gives an empty string.
        /// </summary>
        private static string jsq(string s)
        {
            if (s == null) { return ""; }
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
        private void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Enter in the password box submits the login; submit_Click does not use its sender or
        /// event arguments, so nulls are passed.
        /// </summary>
        private void pwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                submit_Click(null, null);
            }
        }

        private void pwd_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Handles every reply of the shared WebClient, choosing its work from dcode and often
        /// setting dcode again before chaining the next request: settings (1) may lead to the
        /// counter (2), which may lead to the quote (5), after which the state is idle (-1).
        /// </summary>
        private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Login roster reply, started by login_MouseLeftButtonDown.
            if (this.dcode == 0)
            {
                // The roster is decrypted with key bytes derived by Hashing.GetHashKey from a
                // fixed passphrase, the same one used for the settings file.
                byte[] keyBytes = Hashing.GetHashKey("DATA_FILE_PASSPHRASE_PLACEHOLDER");
                // The state goes back to 1 whatever the outcome of the roster download.
                this.dcode = 1;
                // A failed download, or a decrypt or parse failure, leaves doc2 null, which
                // submit_Click then reports as a login error.
                if (!(e.Error != null || e.Result == null))
                {
                    try
                    {
                        this.doc2 = XDocument.Parse(Hashing.Decrypt(keyBytes, e.Result));
                    }
                    catch
                    {
                        this.doc2 = null;
                    }
                }
                else
                {
                    this.doc2 = null;
                    return;
                }
            }
            else if (this.dcode == 1)
            {
                // Main settings reply. dcode is set to 0 first; later steps here set it to 2 or -1
                // depending on whether a counter address exists.
                this.dcode = 0;
                byte[] keyBytes = Hashing.GetHashKey("DATA_FILE_PASSPHRASE_PLACEHOLDER");
                if (e.Error != null) { return; }

                // Unlike the roster, this parse has no try block, so a bad settings file stops the
                // rest of this branch.
                this.doc = XDocument.Parse(Hashing.Decrypt(keyBytes, e.Result));
                XElement cf = this.doc.Element("main").Element("courses");
                // Courses are mapped by position to the buttons cls1..cls6; a course beyond the
                // sixth has no button and is skipped.
                for (int ndx = 0; ndx < cf.Elements("course").Count(); ndx++)
                {
                    if (ndx == 0) { this.cls1.Content = cf.Elements("course").ElementAt(ndx).Attribute("n").Value; this.cls1.Opacity = 1.0; this.cls1.Visibility = Visibility.Visible; }
                    else if (ndx == 1) { this.cls2.Content = cf.Elements("course").ElementAt(ndx).Attribute("n").Value; this.cls2.Opacity = 1.0; this.cls2.Visibility = Visibility.Visible; }
                    else if (ndx == 2) { this.cls3.Content = cf.Elements("course").ElementAt(ndx).Attribute("n").Value; this.cls3.Opacity = 1.0; this.cls3.Visibility = Visibility.Visible; }
                    else if (ndx == 3) { this.cls4.Content = cf.Elements("course").ElementAt(ndx).Attribute("n").Value; this.cls4.Opacity = 1.0; this.cls4.Visibility = Visibility.Visible; }
                    else if (ndx == 4) { this.cls5.Content = cf.Elements("course").ElementAt(ndx).Attribute("n").Value; this.cls5.Opacity = 1.0; this.cls5.Visibility = Visibility.Visible; }
                    else if (ndx == 5) { this.cls6.Content = cf.Elements("course").ElementAt(ndx).Attribute("n").Value; this.cls6.Opacity = 1.0; this.cls6.Visibility = Visibility.Visible; }
                }
                // A button whose content is still an empty string after the loop has no course and
                // is hidden.
                if ((string)this.cls6.Content == "") { this.cls6.Opacity = 0; this.cls6.Visibility = Visibility.Collapsed; }
                if ((string)this.cls5.Content == "") { this.cls5.Opacity = 0; this.cls5.Visibility = Visibility.Collapsed; }
                if ((string)this.cls4.Content == "") { this.cls4.Opacity = 0; this.cls4.Visibility = Visibility.Collapsed; }
                if ((string)this.cls3.Content == "") { this.cls3.Opacity = 0; this.cls3.Visibility = Visibility.Collapsed; }
                if ((string)this.cls2.Content == "") { this.cls2.Opacity = 0; this.cls2.Visibility = Visibility.Collapsed; }
                // Everything from here on relies on Opacity > 0 as the sign that a course button
                // is in use.
                if ((string)this.cls1.Content == "") { this.cls1.Opacity = 0; this.cls1.Visibility = Visibility.Collapsed; }
                // handle from web page - this is initial load
                string href = HtmlPage.Window.Eval("location.href").ToString();
                // IndexOf returns -1 when there is no '?', so indof is 0 and no query is read; for
                // "page.htm?3" the query is "3", which selects cls4.
                int indof = href.IndexOf('?') + 1;
                string clsndx = "";
                if (indof > 0) { clsndx = href.Substring(indof); }
                if (clsndx != "")
                {
                    try
                    {
                        // Query value n selects button n+1 if that button is visible; any other
                        // value, or a hidden target, falls back to cls1.
                        if (clsndx == "1" && this.cls2.Opacity > 0) { this.cls2.IsChecked = true; }
                        else if (clsndx == "2" && this.cls3.Opacity > 0) { this.cls3.IsChecked = true; }
                        else if (clsndx == "3" && this.cls4.Opacity > 0) { this.cls4.IsChecked = true; }
                        else if (clsndx == "4" && this.cls5.Opacity > 0) { this.cls5.IsChecked = true; }
                        else if (clsndx == "5" && this.cls6.Opacity > 0) { this.cls6.IsChecked = true; }
                        else { this.cls1.IsChecked = true; }
                    }
                    catch { }
                }
                else
                {
                    // current course from isolated storage
                    try
                    {
                        // Restores the course saved by cls_Checked; a missing "curclass" key
                        // throws, and the catch selects cls1 and sets classid and classndx
                        // directly.
                        this.cls1.IsChecked = (string)this.apps["curclass"] == "cls1" && this.cls1.Opacity > 0;
                        this.cls2.IsChecked = (string)this.apps["curclass"] == "cls2" && this.cls2.Opacity > 0;
                        this.cls3.IsChecked = (string)this.apps["curclass"] == "cls3" && this.cls3.Opacity > 0;
                        this.cls4.IsChecked = (string)this.apps["curclass"] == "cls4" && this.cls4.Opacity > 0;
                        this.cls5.IsChecked = (string)this.apps["curclass"] == "cls5" && this.cls5.Opacity > 0;
                        this.cls6.IsChecked = (string)this.apps["curclass"] == "cls6" && this.cls6.Opacity > 0;
                    }
                    catch
                    {
                        this.cls1.IsChecked = true;
                        classid = ((string)cls1.Content).Replace("-", "");
                        classndx = 0;
                    }
                }
                // If none is checked, for example because the saved course is now hidden, the
                // first course is selected.
                if (!(bool)this.cls1.IsChecked && !(bool)this.cls2.IsChecked && !(bool)this.cls3.IsChecked && !(bool)this.cls4.IsChecked && !(bool)this.cls5.IsChecked && !(bool)this.cls6.IsChecked) { this.cls1.IsChecked = true; }
                // thoughts
                try
                {
                    // The quote and author are stored HTML-encoded in the settings and decoded
                    // here; a missing "tht" element leaves the quote empty, which later lets a
                    // remote quote be fetched.
                    string qs = HttpUtility.HtmlDecode(this.doc.Element("main").Element("tht").Element("qt").Value);
                    string aus = HttpUtility.HtmlDecode(this.doc.Element("main").Element("tht").Element("auth").Value);
                    this.glbqt = qs;
                    this.glbauth = aus;
                    this.thoughtt.Text = qs;
                    this.thoughta.Text = aus;
                }
                catch { }
                // Box height grows with quote length: over 200 characters 100, over 100 characters
                // 85, any other non-empty quote 77; an empty quote leaves the height unchanged.
                if (this.thoughtt.Text.Length > 200) { this.thoughtb.Height = 100; }
                else if (this.thoughtt.Text.Length > 100) { this.thoughtb.Height = 85; }
                else if (this.thoughtt.Text.Length > 0) { this.thoughtb.Height = 77; }
                // load info
                this.teacher.Text = this.doc.Element("main").Element("title").Value;
                // These elements are read without a try, so each must exist in the settings file.
                this.school.Text = this.doc.Element("main").Element("stitle").Value;
                this.phead.Text = this.doc.Element("main").Element("phead").Value;
                this.theme.Text = this.doc.Element("main").Element("cap").Value;
                try
                {
                    // An "rcp" element whose "v" attribute is "1" shows the change-password link.
                    if (this.doc.Element("main").Element("rcp").Attribute("v").Value.Trim() == "1")
                    {
                        this.cpwd.Opacity = 1;
                        this.cpwd.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.cpwd.Opacity = 0;
                        this.cpwd.Visibility = Visibility.Collapsed;
                    }
                }
                catch { }
                // The title text goes through jsq so a quote in it cannot end the script string
                // early.
                HtmlPage.Window.Eval("document.title='" + jsq(this.teacher.Text) + "`s School Website'");
                // A non-empty "cntr" address starts the counter request, with dcode set to 2 first
                // so the reply is routed correctly; otherwise the page goes idle.
                if (this.doc.Element("main").Element("cntr").Value.Trim() != "")
                {
                    this.cntr2.Visibility = Visibility.Visible;
                    dcode = 2;
                    wc.DownloadStringAsync(new Uri(this.doc.Element("main").Element("cntr").Value.Trim()));
                }
                else
                {
                    this.cntr2.Visibility = Visibility.Collapsed;
                    // Idle (-1) is the state vlog_MouseLeftButtonDown waits for.
                    dcode = -1;
                }
                // A new DateTimeFormatInfo uses the invariant culture, so month names are English
                // whatever the browser culture, for example "April" followed by the "cap2" text.
                DateTimeFormatInfo dtfInfo = new DateTimeFormatInfo();
                month.Text = dtfInfo.GetMonthName(DateTime.Now.Month) + " " + this.doc.Element("main").Element("cap2").Value;
                month2.Text = month.Text;
                // Kept in em for the mailto link in email_MouseLeftButtonDown.
                em = this.doc.Element("main").Element("em").Value;
                email.Text = em;
                try
                {
                    // Both attributes are optional; if either is missing, the previous values
                    // stay.
                    tid = this.doc.Element("main").Element("courses").Attribute("tid").Value;
                    termno = this.doc.Element("main").Element("courses").Attribute("t").Value;
                }
                catch { }
                // Three-letter weekday plus ", MMM dd", for example "Thu, Apr 16".
                this.cdate.Text = DateTime.Now.DayOfWeek.ToString().Substring(0, 3);
                this.cdate.Text = this.cdate.Text + DateTime.Now.ToString(", MMM dd");
                try
                {
                    // The extension is switched to .png because Silverlight's BitmapImage decodes
                    // PNG and JPEG but not GIF.
                    string dt = this.doc.Element("main").Element("schlogo").Value.Replace(".gif", ".png");
                    if (dt != "")
                    {
                        BitmapImage bi = new BitmapImage(new Uri(dt, UriKind.RelativeOrAbsolute));
                        this.icon.Source = bi;
                    }
                }
                catch { }
                // Zero-based month, so January reads the first "pic" element.
                int ist = DateTime.Now.Month - 1;
                string picDefault = "";
                string picPath = "";
                string monthPic = "";
                try
                {
                    picDefault = this.doc.Element("main").Element("pics").Attribute("df").Value;
                }
                catch { }
                try
                {
                    picPath = this.doc.Element("main").Element("pics").Attribute("pb").Value;
                }
                catch { }
                try
                {
                    monthPic = this.doc.Element("main").Element("pics").Elements("pic").ElementAt(ist).Value;
                }
                catch { }
                // A default picture in "df" wins over the month's picture; both are prefixed by
                // the "pb" path. When both are empty, the built-in image is used without that
                // prefix.
                if (picDefault != "")
                {
                    picPath = picPath + picDefault;
                }
                else if (monthPic != "")
                {
                    picPath = picPath + monthPic;
                }
                else
                {
                    picPath = "images/DMmypic.jpg";
                }
                // Double quotes are removed so a quoted path in the settings still forms a valid
                // Uri.
                picPath = picPath.Replace("\"", "");
                BitmapImage bix = new BitmapImage(new Uri(picPath, UriKind.RelativeOrAbsolute));
                Image picture = new Image();
                picture.Source = bix;
                this.mypic.Children.Clear();
                this.mypic.Children.Add(picture);
                this.mypic.Visibility = Visibility.Visible;
                this.mypic.Opacity = 100;
                int clsNudge = 0;
                int clsRise = 0;
                // The course count sets the layout: more than three courses uses a taller panel in
                // two columns and smaller gaps between buttons.
                int clscnt = this.doc.Element("main").Element("courses").Elements("course").Count();
                if (clscnt > 3)
                {
                    // For a panel 100 high this gives 140.
                    this.PNoption.Height = this.PNoption.Height * 2 - 60;
                    if (clscnt == 6)
                    {
                        // Six courses: the first button gets a top margin of 4 and the rest 0;
                        // five give 12 and 2; four give 14 and 4, since the first button's margin
                        // is clsNudge + clsRise.
                        clsRise = 4;
                        clsNudge = 0;
                    }
                    else if (clscnt == 5)
                    {
                        clsRise = 10;
                        clsNudge = 2;
                        this.cls6.Opacity = 0;
                        this.cls6.Visibility = Visibility.Collapsed;
                    }
                    else if (clscnt == 4)
                    {
                        clsRise = 10;
                        clsNudge = 4;
                        this.cls6.Opacity = 0;
                        this.cls5.Opacity = 0;
                        this.cls6.Visibility = Visibility.Collapsed;
                        this.cls5.Visibility = Visibility.Collapsed;
                    }
                    this.phead.Margin = new Thickness(0, 5, 21, 0);
                    this.cls1.Margin = new Thickness(24, clsNudge + clsRise, 0, 0);
                    this.cls2.Margin = new Thickness(24, clsNudge, 0, 0);
                    this.cls3.Margin = new Thickness(24, clsNudge, 0, 0);
                    this.cls4.Margin = new Thickness(24,  clsNudge, 0, 0);
                    this.cls5.Margin = new Thickness(24,  clsNudge, 0, 0);
                    this.cls6.Margin = new Thickness(24, clsNudge, 0, 0); 
                }
                // Three or fewer courses keep the original panel height and only hide the unused
                // buttons.
                if (clscnt == 3)
                {
                    this.cls6.Opacity = 0;
                    this.cls5.Opacity = 0;
                    this.cls4.Opacity = 0;
                    this.cls6.Visibility = Visibility.Collapsed;
                    this.cls5.Visibility = Visibility.Collapsed;
                    this.cls4.Visibility = Visibility.Collapsed;
                }
                else if (clscnt == 2)
                {
                    this.cls6.Opacity = 0;
                    this.cls5.Opacity = 0;
                    this.cls4.Opacity = 0;
                    this.cls3.Opacity = 0;
                    this.cls6.Visibility = Visibility.Collapsed;
                    this.cls5.Visibility = Visibility.Collapsed;
                    this.cls4.Visibility = Visibility.Collapsed;
                    this.cls3.Visibility = Visibility.Collapsed;
                }
                else if (clscnt == 1)
                {
                    this.cls6.Opacity = 0;
                    this.cls5.Opacity = 0;
                    this.cls4.Opacity = 0;
                    this.cls3.Opacity = 0;
                    this.cls2.Opacity = 0;
                    this.cls6.Visibility = Visibility.Collapsed;
                    this.cls5.Visibility = Visibility.Collapsed;
                    this.cls4.Visibility = Visibility.Collapsed;
                    this.cls3.Visibility = Visibility.Collapsed;
                    this.cls2.Visibility = Visibility.Collapsed;
                }
                int lmm = DateTime.Now.Month;
                // Month and day are joined as a four-digit MMDD string, so April 16 gives "0416"
                // and string comparison orders dates within a year.
                int ldd = DateTime.Now.Day;// example = 0416
                string clndr = string.Format("{0:00}{1:00}", lmm, ldd);
                int icnCnt = this.doc.Element("main").Element("icns").Elements("icn").Count();
                string thisicn = "XX";
                XElement icnf = this.doc.Element("main").Element("icns");
                // Each "icn" value ends in MMDD. The loop keeps the last entry not later than
                // today and stops at the first later one, so it expects the entries in date order.
                for (int ndx = 0; ndx < icnCnt; ndx++)
                {
                    string icndt = icnf.Elements("icn").ElementAt(ndx).Value;
                    if (icndt.Substring(icndt.Length - 4).CompareTo(clndr) > 0) { break; } // passed date
                    thisicn = icndt;
                }
                // When even the first entry is later than today, the last entry of the list is
                // used instead.
                if (thisicn == "XX")
                {
                    thisicn = icnf.Elements("icn").ElementAt(icnCnt - 1).Value;
                }
                // The icon is shown only if the chosen entry is in the current month: with entries
                // ending 0301, 0415 and 0501 on 0416, "0415" is chosen and the file is the "ib"
                // path plus "icn_" plus that value plus ".png".
                if (lmm == Convert.ToInt32(thisicn.Substring(thisicn.Length - 4, 2))) // month match
                {
                    clndr = this.doc.Element("main").Element("icns").Attribute("ib").Value;
                    clndr = clndr + "icn_" + thisicn + ".png";
                    BitmapImage bi = new BitmapImage(new Uri(clndr, UriKind.RelativeOrAbsolute));
                    this.icn.Source = bi;
                    this.month.TextAlignment = TextAlignment.Left;
                    this.month2.TextAlignment = TextAlignment.Left;
                }
                else
                {
                    // Without an icon, the month captions are centred in the space the icon would
                    // take.
                    this.icn.Source = null;
                    this.month.TextAlignment = TextAlignment.Center;
                    this.month2.TextAlignment = TextAlignment.Center;
                }

                try
                {
                    // Admin and log links appear only when the stored display name equals the
                    // settings title, which is the name submit_Click saves for the teacher
                    // account, and an admin address exists.
                    if (this.doc.Element("main").Element("title").Value == username.Text && this.doc.Element("main").Element("admin").Value != "")
                    {
                        this.admin.Opacity = 1;
                        this.vlog.Opacity = 1;
                        this.admin.Visibility = Visibility.Visible;
                        this.vlog.Visibility = Visibility.Visible;
                        this.admin.Cursor = Cursors.Hand;
                        this.vlog.Cursor = Cursors.Hand;
                        // The teacher account never shows the change-password link.
                        this.cpwd.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.admin.Opacity = 0;
                        this.vlog.Opacity = 0;
                        this.admin.Visibility = Visibility.Collapsed;
                        this.vlog.Visibility = Visibility.Collapsed;
                        this.admin.Cursor = Cursors.Arrow;
                        this.vlog.Cursor = Cursors.Arrow;
                    }
                }
                catch { this.admin.Opacity = 0; }
            }
            else if (this.dcode == 2)
            {
                // Counter reply: either an XML document whose root text is the number or the bare
                // number, shown with six digits, so "42" becomes "000042". A reply that is not a
                // number leaves the counter text unchanged.
                try
                {
                    if (e.Result.IndexOf("<?xml") >= 0)
                    {
                        XDocument cdx = XDocument.Parse(e.Result);
                        this.cntrn.Text = string.Format("{0:000000}", Convert.ToInt32(cdx.Root.Value));
                    }
                    else
                    {
                        this.cntrn.Text = string.Format("{0:000000}", Convert.ToInt32(e.Result));
                    }
                    this.cntr2.Visibility = Visibility.Visible;
                }
                catch { }
                try
                {
                    // A remote quote is fetched only if an "rt" address is set and the settings
                    // supplied no quote or author; dcode is set to 5 before that request.
                    string thoughtUrl = this.doc.Element("main").Element("rt").Value.Trim();
                    if (thoughtUrl != "" && this.thoughtt.Text == "" && this.thoughta.Text == "")
                    {
                        this.dcode = 5;
                        wc.DownloadStringAsync(new Uri(thoughtUrl));
                    }
                    else
                    {
                        this.dcode = -1;
                    }
                }
                catch { }
            }
            else if (this.dcode == 3)
            {
                // log
                try
                {
                    HtmlPage.Window.Alert("HH");
                }
                catch { }
            }
            else if (this.dcode == 4)
            {
                // view log
                try
                {
                    // A non-empty "k" attribute means the log is encrypted with a key derived from
                    // it; otherwise the reply is shown as plain text.
                    string randomkey = this.doc.Element("main").Element("vlog").Attribute("k").Value.Trim();
                    if (randomkey != "")
                    {
                        byte[] keyBytes = Hashing.GetHashKey(randomkey);
                        string emp = Hashing.Decrypt(keyBytes, e.Result);
                        // A decrypted reply containing "<html>" is taken as an empty log.
                        if (emp.IndexOf("<html>") >= 0)
                        {
                            this.vlogt.Text = "EMPTY LOG";
                        }
                        else
                        {
                            this.vlogt.Text = Hashing.Decrypt(keyBytes, e.Result);
                        }
                    }
                    else
                    {
                        this.vlogt.Text = e.Result;
                    }
                    // Starts the animation that shows the log panel; the close cursor is enabled
                    // to match.
                    this.sbviewin.Begin();
                    this.vlexit.Cursor = Cursors.Hand;
                }
                catch { }
                // Returns to idle even when showing the log failed, so the log link works again.
                dcode = -1;
            }
            else if (this.dcode == 5)
            {
                // thought download
                if (e.Error != null) { dcode = -1; return; }
                // The quote reply is "quote^author", either bare or as the root text of an XML
                // document, for example "Learn daily^Anon".
                string[] dthou = null;
                if (e.Result.IndexOf("<?xml") >= 0)
                {
                    XDocument cdt = XDocument.Parse(e.Result);
                    string xd1 = cdt.Root.Value;
                    dthou = xd1.Split('^');
                }
                else { dthou = e.Result.Split('^'); }
                // Each part is taken in its own try, so a reply without '^' keeps the previous
                // author.
                try { this.glbqt = HttpUtility.HtmlDecode(dthou[0]); }
                catch { }
                try { this.glbauth = HttpUtility.HtmlDecode(dthou[1]); }
                catch { }
                this.thoughtt.Text = this.glbqt;
                this.thoughta.Text = this.glbauth;
                // Same height rule as for a quote read from the settings.
                if (this.thoughtt.Text.Length > 200) { this.thoughtb.Height = 100; }
                else if (this.thoughtt.Text.Length > 100) { this.thoughtb.Height = 85; }
                else if (this.thoughtt.Text.Length > 0) { this.thoughtb.Height = 77; }
                dcode = -1;
            }
        }
        /// <summary>
        /// Opens the login panel and downloads the roster of the selected course from its folder,
        /// for example "MTH1W/bwteach.txt?123". Clicks while a request is running are ignored,
        /// since the shared WebClient cannot run two at once.
        /// </summary>
        private void login_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (wc.IsBusy) { return; }
            this.sblogin.Begin();
            dcode = 0;
            this.usr.Text = "";
            this.pwd.Password = "";
            this.usr.Focus();
            System.Random rand = new System.Random();
            int rannbr = rand.Next(0, 1000000);
            string addno = rannbr.ToString(); 
            wc.DownloadStringAsync(new Uri(this.classid + "/bwteach.txt" + "?" + addno, UriKind.Relative));
        }
        /// <summary>
        /// Checks the typed id and password against the roster in doc2, or against the course
        /// password when the id equals tid. On success it saves the user in site storage, may send
        /// a log request, and reloads the page.
        /// </summary>
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            string s = "";
            string pskey = "";
            string logUrl = "";
            this.sblogout.Begin();
            this.cls1.Focus();
            // An empty id or password stops here, so the empty pskey left by a failed lookup can
            // never match a typed password.
            if (this.usr.Text == "" || this.pwd.Password == "") { return; }
            try
            {
                // The query yields every roster "id" element whose "u" attribute equals the typed
                // id; only the first match is used.
                var records = from c in this.doc2.Descendants("id") where c.Attribute("u").Value == this.usr.Text select new clsdetail { fn = (string)c.Attribute("fn"), ln = (string)c.Attribute("ln"), tu = (string)c.Attribute("tu"), tln = (string)c.Attribute("tln"), tfn = (string)c.Attribute("tfn"), cl = (string)c.Attribute("cl"), pwd = (string)c.Attribute("pwd") };
                try
                {
                    if (this.usr.Text != this.tid)
                    {
                        // With no matching entry, ElementAt(0) throws and the inner catch shows a
                        // login error; a null doc2 makes the query throw and the outer catch does
                        // the same.
                        pskey = records.ElementAt(0).pwd;
                        s = records.ElementAt(0).fn + " " + records.ElementAt(0).ln;
                        if (this.doc.Element("main").Element("rcp").Attribute("v").Value.Trim() == "1")
                        {
                            this.cpwd.Opacity = 1;
                            this.cpwd.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // The teacher's password and display name come from the settings file, not
                        // from the roster.
                        pskey = this.doc.Element("main").Element("courses").Attribute("pwd").Value;
                        s = this.doc.Element("main").Element("title").Value;
                        this.cpwd.Visibility = Visibility.Collapsed;
                    }
                }
                catch
                {
                    this.greet.Text = "";
                    username.Text = "LOGIN ERROR!";
                }
            }
            catch
            {
                this.greet.Text = "";
                username.Text = "LOGIN ERROR!";
            }
            // Case-sensitive comparison of the typed password with the stored one.
            if (pwd.Password.Equals(pskey))
            {
                // save user id to site isolated storage
                string thisuser = this.usr.Text;
                try
                {
                    // Setting an indexer entry is tried first; Add in the catch covers the case
                    // where assigning fails.
                    this.siteSettings["bwuserid"] = thisuser;
                    this.siteSettings["bwusername"] = s;
                }
                catch
                {
                    this.siteSettings.Add("bwuserid", thisuser);
                    this.siteSettings.Add("bwusername", s);
                }
                try
                {
                    logUrl = this.doc.Element("main").Element("log").Value;
                }
                catch { }
                // The log address is expected to already carry a query string, since "&c=" and
                // "&u=" are appended; logins with the teacher id are not logged.
                if (logUrl != "" && thisuser != this.tid)
                {
                    // dcode 3 routes the reply to the log branch.
                    dcode = 3;
                    wc.DownloadStringAsync(new Uri(logUrl + "&c=" + this.classid + "&u=" + thisuser, UriKind.RelativeOrAbsolute));
                }
                // reload page
                try
                {
                    // Assigning the current address to location.href reloads the page, so the
                    // constructor reads the newly saved user name.
                    HtmlPage.Window.Eval("location.href='" + jsq(Convert.ToString(HtmlPage.Window.Eval("location.href"))) + "'");
                }
                catch { }
            }
            else
            {
                return;
            }
            this.pwd.Password = "";
            this.usr.Text = "";
        }

        /// <summary>
        /// Enter in the id box moves to the password box instead of submitting.
        /// </summary>
        private void usr_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.pwd.Focus();
            }
        }

        /// <summary>
        /// Opens the course's seventh button link (index 6); nothing happens while the teacher
        /// account is shown.
        /// </summary>
        private void BTNprogress_Click(object sender, RoutedEventArgs e)
        {
            if (this.doc.Element("main").Element("title").Value != username.Text)
            {
                // Course buttons are read by fixed position: 0 outline, 1 homework, 2 corrections,
                // 3 links, 4 audio/video, 5 marks, 6 progress.
                XElement button = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(6);
                string stru = button.Element("u").Value;
                // Stored links use a backtick where the URL needs '&', so it is converted back
                // before use.
                stru = stru.Replace("`", "&");
                doPopup(stru);
            }
        }
        private void email_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the mail client for the teacher address by navigating to a mailto link.
            HtmlPage.Window.Eval("location.href='mailto:" + jsq(em) + "'");
        }

        /// <summary>
        /// Same as BTNprogress_Click but for the marks link at index 5; unlike the other buttons,
        /// an empty or "#" link is not filtered out here.
        /// </summary>
        private void BTNmarks_Click(object sender, RoutedEventArgs e)
        {
            if (this.doc.Element("main").Element("title").Value != username.Text)
            {
                XElement button = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(5);
                string stru = button.Element("u").Value;
                stru = stru.Replace("`", "&");
                doPopup(stru);
            }
        }
        /// <summary>
        /// Shows a balloon with the marks date ("d") and description ("t") while hovering; an empty
        /// date means no balloon.
        /// </summary>
        private void BTNmarks_MouseEnter(object sender, MouseEventArgs e)
        {
            XElement button = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(5);
            this.blndate.Text = button.Element("d").Value.Trim();
            if (this.blndate.Text != "")
            {
                this.blndesc.Text = button.Element("t").Value;
                this.blndesc.Text = this.blndesc.Text + " ";
                this.spcmark.Opacity = 1;
                this.sbmark.Begin();
            }
        }
        private void BTNmarks_MouseLeave(object sender, MouseEventArgs e)
        {
            this.sbblnout.Begin();
        }

        /// <summary>
        /// The admin link acts only while visible and opaque, which the settings handler allows
        /// only for the teacher account.
        /// </summary>
        private void admin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.admin.Visibility == Visibility.Visible && this.admin.Opacity > 0)
            {
                string stru = this.doc.Element("main").Element("admin").Value;
                stru = stru.Replace("`", "&");
                doPopup(stru);
            }
        }

        /// <summary>
        /// Blanks the saved user id and name, warns the user, then reloads the page so it opens
        /// logged out.
        /// </summary>
        private void logout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // clear site isolated storage - user id to blank
            try
            {
                this.siteSettings["bwuserid"] = "";
                this.siteSettings["bwusername"] = "";
            }
            catch
            {
                this.siteSettings.Add("bwuserid", "");
                this.siteSettings.Add("bwusername", "");
            }
            // reload course
            HtmlPage.Window.Alert("Current user is about to logout.");
            HtmlPage.Window.Eval("location.href='" + jsq(HtmlPage.Window.Eval("location.href").ToString()) + "'");
        }

        /// <summary>
        /// Records the chosen course: the button text without hyphens becomes classid ("MTH-1W"
        /// gives "MTH1W") and the button name gives classndx, cls1 being 0.
        /// </summary>
        private void cls_Checked(object sender, RoutedEventArgs e)
        {
            // store current class in local area
            classid = ((string)((RadioButton)(sender)).Content).Replace("-", "");
            if (((RadioButton)(sender)).Name == "cls1") { classndx = 0; }
            else if (((RadioButton)(sender)).Name == "cls2") { classndx = 1; }
            else if (((RadioButton)(sender)).Name == "cls3") { classndx = 2; }
            else if (((RadioButton)(sender)).Name == "cls4") { classndx = 3; }
            else if (((RadioButton)(sender)).Name == "cls5") { classndx = 4; }
            else if (((RadioButton)(sender)).Name == "cls6") { classndx = 5; }
            try
            {
                // The button name is saved so the next page load can reselect this course.
                apps["curclass"] = ((RadioButton)(sender)).Name;
            }
            catch
            {
                apps.Add("curclass", ((RadioButton)(sender)).Name);
            }
        }

        private void cls_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the outline link; an empty link or "#" means the course has none.
        /// </summary>
        private void BTNoutline_Click(object sender, RoutedEventArgs e)
        {
            XElement button = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(0);
            string stru = button.Element("u").Value;
            stru = stru.Replace("`", "&");
            if (stru != "" && stru != "#")
            {
                doPopup(stru);
            }
        }

        private void BTNhomework_Click(object sender, RoutedEventArgs e)
        {
            XElement button = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(1);
            string stru = button.Element("u").Value;
            stru = stru.Replace("`", "&");
            if (stru != "" && stru != "#")
            {
                doPopup(stru);
            }
        }
        /// <summary>
        /// Opens a URL in a new window through the host page's doPopup function, sized to the
        /// screen width and the screen height minus 30, at the top-left corner.
        /// </summary>
        private void doPopup(string s)
        {
            // popup new window
            string thisW = HtmlPage.Window.Eval("screen.width").ToString();
            int thisH0d = Convert.ToInt32(HtmlPage.Window.Eval("screen.height")) - 30;
            string thisH = thisH0d.ToString();
            string attribs = "width=" + thisW + ",height=" + thisH + ",scrollbars=yes,menubar=no,toolbar=no,location=no,status=no,top=0,left=0";
            Random random1 = new Random();
            // A random number from 0 to 9999 makes the window name, such as "popup4821", so a new
            // popup usually does not reuse an open one.
            double rdmno = Math.Floor((double)random1.Next(10000));
            string ss1 = rdmno.ToString();
            string ss2 = "popup" + ss1;
            ScriptObject win1 = HtmlPage.Window;
            object[] args = new object[3];
            args[0] = s;
            args[1] = ss2;
            args[2] = attribs;
            win1.Invoke("doPopup", args);
        }
        /// <summary>
        /// Returns the value of query parameter v in s1, or "" if absent: for
        /// "a.wmv?h=240&amp;w=320", v "w" gives "320". Without '?', IndexOf gives -1, so the whole
        /// string is parsed as the query.
        /// </summary>
        private string getParm(string v, string s1)
        {
            string rt = s1.Substring(s1.IndexOf('?') + 1);
            string[] msd = rt.Split('&');
            int maxsd = msd.Length;
            for (int gnx = 0; gnx < maxsd; gnx++)
            {
                int x = msd[gnx].IndexOf('=');
                if (x >= 0 && msd[gnx].Substring(0, x) == v) { return msd[gnx].Substring(x + 1); }
            }
            return "";
        }
        /// <summary>
        /// Opens a media player page, mpv1.htm or mpv2.htm, in a popup sized from the link's h and
        /// w parameters, passing the media name and size on in the query.
        /// </summary>
        private void doMediaPopup(string s, int cd) // cd = window code, 1=video, 2=audio 
        {
            int atl = 200;
            int aln = 110;
            int ah = 258;
            int aw = 320;
            int aa = 1;
            if (cd == 2) { ah = 220; }
            // A missing or non-numeric parameter makes Convert throw, so the default stays: 258
            // high for video, 220 for audio, 320 wide, a=1. Otherwise 18 is added to h.
            try { ah = Convert.ToInt32(getParm("h",s)) + 18; }
            catch { }
            try { aw = Convert.ToInt32(getParm("w", s)); }
            catch { }
            try { aa = Convert.ToInt32(getParm("a", s)); }
            catch { }
            // The "me" parameter names the media; without it the link itself, minus any query, is
            // used.
            string avu = getParm("me",s);
            int px1;
            if (avu == "") // no media name
            {
                px1 = s.IndexOf('?');
                if (px1 >= 0)
                {
                    avu = s.Substring(0, px1);
                }
                else
                {
                    avu = s;
                }
            }
            string pgurl = "";
            // validate audio/video height min/max
            if (cd == 1)
            {
                // Video height below 258 becomes 258; audio below 258 becomes 224; above 480
                // either becomes 432.
                if (ah < 258) { ah = 258; }
                if (ah > 480) { ah = 432; }
            }
            else
            {
                if (ah < 258) { ah = 224; }
                if (ah > 480) { ah = 432; }
            }
            // Width is kept between 320 and 640, so w=800 gives 640.
            if (aw > 640) { aw = 640; };
            if (aw < 320) { aw = 320; };
            // Tall windows are centred vertically: on a screen 1024 high, a height of 432 gives a
            // top of 296.
            if (ah > 400) { atl = (Convert.ToInt32(HtmlPage.Window.Eval("screen.height").ToString()) - ah) / 2; }
            string attribs = "width=" + aw + ",height=" + ah + ",scrollbars=no,menubar=no,toolbar=no,location=no,status=no,top=" + atl + ",left=" + aln;
            Random random1 = new Random();
            double rdmno = Math.Floor((double)random1.Next(10000));
            string ss1 = rdmno.ToString();
            string ss2 = "popup" + ss1;
            pgurl = "mpv" + cd + ".htm?me=" + avu + "&h=" + ah + "&w=" + aw + "&a=" + aa;
            ScriptObject win1 = HtmlPage.Window;
            object[] args = new object[3];
            args[0] = pgurl;
            args[1] = ss2;
            args[2] = attribs;
            win1.Invoke("doPopup", args);
        }

        /// <summary>
        /// Opens the links page of the selected course (index 3) when one is set.
        /// </summary>
        private void BTNlinks_Click(object sender, RoutedEventArgs e)
        {
            XElement button = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(3);
            string stru = button.Element("u").Value;
            stru = stru.Replace("`", "&");
            if (stru != "" && stru != "#")
            {
                doPopup(stru);
            }
        }

        /// <summary>
        /// Opens the corrections link of the selected course (index 2) when one is set.
        /// </summary>
        private void BTMcorrections_Click(object sender, RoutedEventArgs e)
        {
            XElement button = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(2);
            string stru = button.Element("u").Value;
            stru = stru.Replace("`", "&");
            if (stru != "" && stru != "#")
            {
                doPopup(stru);
            }
        }
        /// <summary>
        /// Audio/video button (index 4). Internet Explorer always gets the video player popup;
        /// other browsers get the audio player for wmv, wma, asf or mp3 files and go to the link in
        /// the same window for anything else.
        /// </summary>
        private void BTNav_Click(object sender, RoutedEventArgs e)
        {
            XElement button = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(4);
            string stru = button.Element("u").Value;
            string gts = ""; // media type
            stru = stru.Replace("`", "&");
            if (stru != "" && stru != "#")
            {
                if (HtmlPage.BrowserInformation.Name.IndexOf("Microsoft Internet Explorer") >= 0)
                {
                    doMediaPopup(stru, 1); return;
                }
                // The extension is taken from the path before any query, so "media/talk.mp3?h=40"
                // gives "mp3"; the match is case-sensitive.
                int queryAt = stru.IndexOf('?');
                if (queryAt >= 0)
                {
                    gts = stru.Substring(0, queryAt);
                }
                else
                {
                    gts = stru;
                }
                int dotAt = gts.LastIndexOf('.');
                if (dotAt >= 0)
                {
                    string extension = gts.Substring(dotAt + 1);
                    if (extension == "wmv" || extension == "wma" || extension == "asf" || extension == "mp3" ) { doMediaPopup(stru, 2); return; }
                }
                // The address is escaped with jsq before it is put inside the script string.
                HtmlPage.Window.Eval("location.href='" + jsq(stru) + "'");
            }
        }

        /// <summary>
        /// While hovering, the quote area shows the links button's "t" and "d" texts; the
        /// storyboards fade the area out and back in around the swap.
        /// </summary>
        private void BTNlinks_MouseEnter(object sender, MouseEventArgs e)
        {
            this.sbdescout.Begin();
            this.thoughtt.Text = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(3).Element("t").Value;
            this.thoughta.Text = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(3).Element("d").Value;
            this.sbdescin.Begin();
        }
        /// <summary>
        /// Restores the saved quote and author from glbqt and glbauth.
        /// </summary>
        private void BTNlinks_MouseLeave(object sender, MouseEventArgs e)
        {
            this.sbdescout.Begin();
            this.thoughtt.Text = this.glbqt;
            this.thoughta.Text = this.glbauth;
            this.sbdescin.Begin();
        }
        /// <summary>
        /// Same hover swap as BTNlinks_MouseEnter, using the audio/video button's texts.
        /// </summary>
        private void BTNav_MouseEnter(object sender, MouseEventArgs e)
        {
            this.sbdescout.Begin();
            this.thoughtt.Text = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(4).Element("t").Value;
            this.thoughta.Text = this.doc.Element("main").Element("courses").Elements("course").ElementAt(classndx).Elements("b").ElementAt(4).Element("d").Value;
            this.sbdescin.Begin();
        }
        private void BTNav_MouseLeave(object sender, MouseEventArgs e)
        {
            this.sbdescout.Begin();
            this.thoughtt.Text = this.glbqt;
            this.thoughta.Text = this.glbauth;
            this.sbdescin.Begin();
        }
        /// <summary>
        /// Downloads the visit log only when no other request is running (dcode -1) and the log
        /// link is shown; dcode 4 routes the reply to the log branch.
        /// </summary>
        private void vlog_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.dcode != -1) { return; }
            if (this.vlog.Visibility == Visibility.Visible && this.vlog.Opacity > 0)
            {
                this.dcode = 4;
                try
                {
                    string stru = this.doc.Element("main").Element("vlog").Value;
                    wc.DownloadStringAsync(new Uri(stru, UriKind.RelativeOrAbsolute));
                }
                catch { }
            }
        }
        /// <summary>
        /// Closes the log panel; the opacity check ignores clicks while the close control is
        /// transparent.
        /// </summary>
        private void vlexit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.vlexit.Opacity > 0)
            {
                this.vlexit.Cursor = Cursors.Arrow;
                this.sbviewout.Begin();
            }
        }
        /// <summary>
        /// Opens the change-password page next to the "rcp" address. The address is cut back to its
        /// folder, and one more segment is removed if that folder contains ".asmx", so
        /// "svc/Pwd.asmx/Change" gives "svc/" and then "svc/DMcpwd.htm?" plus classid.
        /// </summary>
        private void cpwd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int thisW = Convert.ToInt32(HtmlPage.Window.Eval("screen.width").ToString());
            int thisH = Convert.ToInt32(HtmlPage.Window.Eval("screen.height").ToString());
            int atl = 150;
            int aln = 200;
            string pgurl = this.doc.Element("main").Element("rcp").Value;
            int pxa2 = pgurl.LastIndexOf("/");
            if (pxa2 >= 0)
            {
                pgurl = pgurl.Substring(0, pxa2 + 1);
                if (pgurl.IndexOf(".asmx") >= 0) // strip webservice file name
                {
                    pxa2 = pgurl.Substring(0, pgurl.Length - 1).LastIndexOf("/");
                    if (pxa2 >= 0)
                    {
                        pgurl = pgurl.Substring(0, pxa2 + 1);
                    }
                }
                pgurl = pgurl + "DMcpwd.htm?" + this.classid;
            }
            // The 320 by 220 window opens 200 from the top and 150 from the left.
            string attribs = "width=320,height=220,scrollbars=no,menubar=no,toolbar=no,location=no,status=no,top=" + aln + ",left=" + atl;
            Random random1 = new Random();
            double rdmno = Math.Floor((double)random1.Next(10000));
            string ss1 = rdmno.ToString();
            string ss2 = "popup" + ss1;
            ScriptObject win1 = HtmlPage.Window;
            object[] args = new object[3];
            args[0] = pgurl;
            args[1] = ss2;
            args[2] = attribs;
            win1.Invoke("doPopup", args);
        }
    }
}
