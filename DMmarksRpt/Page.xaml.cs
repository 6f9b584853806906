/*
 * Builds a marks report for the logged-in student of one class inside a Silverlight page. The
 * constructor reads a class id from the browser URL and starts an asynchronous download of that
 * class's bwteach.txt. The completion handler checks for a stored user id, decrypts and parses the
 * text into the shared doc field, and then calls processStud. processStud copies the student's
 * tests element into d2, reads the category weights and titles from doc, and appends to rpt1, in
 * order: up to three test sections, a term summary, an exam part and a final-mark part. Failures
 * while loading disable the PgUp and PgDn buttons and show a browser alert; otherwise those two
 * buttons move sv by fixed steps.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Windows.Browser;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using DMrdet;

namespace DMmarksRpt
{
    public partial class Page : UserControl
    {
        /// <summary>
        /// One client for the class-file download. Its completion event is wired in the constructor
        /// before the request starts.
        /// </summary>
        WebClient wc = new WebClient();
        /// <summary>
        /// Step in pixels for the paging buttons. Each click moves glbp by this amount before it is
        /// clamped.
        /// </summary>
        double sr = 420;
        /// <summary>
        /// Filled in processStud with the student's name, id, class, teacher name, teacher id and
        /// password, taken from the student's id element.
        /// </summary>
        bwgraph xrec = new bwgraph();
        /// <summary>
        /// Per-site isolated storage. The completion handler reads the stored bwuserid from it to
        /// decide whether a user is logged in.
        /// </summary>
        IsolatedStorageSettings siteSettings = IsolatedStorageSettings.SiteSettings;
        /// <summary>
        /// Runs once when the page is created. It wires the completion handler before calling
        /// DownloadStringAsync so that the handler receives the result.
        /// </summary>
        public Page()
        {
            InitializeComponent();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);

            // Reads the browser's screen height through a JavaScript eval and stores it in sh.
            sh = Convert.ToDouble(HtmlPage.Window.Eval("screen.height").ToString());
            // Fixes this height at 3500 before any report content exists, however many rows are
            // added later.
            bwMarksSA.Height = 3500;

            // The full page URL; the class id and tid are cut out of its query string below.
            string href = HtmlPage.Window.Eval("location.href").ToString();
            // Default class id, kept when the URL has no '?' at all.
            classid = "CLASS01";
            tid = "";
            // IndexOf returns -1 when the character is absent, so adding 1 makes q and amp 0 for
            // "not found" and otherwise the index just past the character. Example: for
            // "p.html?AB&X", q is 7 and amp is 10, so classid = Substring(7, 10-7-1 = 2) = "AB"
            // and tid = Substring(10) = "X".
            var q = href.IndexOf('?') + 1;
            var amp = href.IndexOf('&') + 1;
            if (q > 0)
            {
                if (amp > 0)
                {
                    classid = href.Substring(q, amp - q - 1);
                    tid = href.Substring(amp);
                }
                else
                {
                    // With no '&', everything after '?' is the class id and tid stays empty.
                    classid = href.Substring(q);
                }
            }

            // An empty id comes from a URL that ends in '?' or has '&' right after it. For
            // "p.html?&X", q is 7 and amp is 8, so the substring length is 8-7-1 = 0.
            if (classid == "")
            {
                // Paging is disabled and doc is cleared, and the return below means no download is
                // started.
                PgUp.IsEnabled = false;
                PgDn.IsEnabled = false;

                HtmlPage.Window.Alert("Invalid class ID.");
                doc = null;
                return;
            }

            // Requests "<classid>/bwteach.txt" relative to the page. The random number in the
            // query makes each request URL different, so a cached copy is not reused. The result
            // arrives in wc_DownloadStringCompleted.
            wc.DownloadStringAsync(new Uri(classid + "/bwteach.txt?" + new Random().Next(0, 1000000), UriKind.Relative));
        }

        /// <summary>
        /// Stored user id read from the site settings. processStud matches it against the u
        /// attribute of each id element.
        /// </summary>
        string myuserid;
        /// <summary>
        /// Class id from the query string. It is used as the folder that holds the data file.
        /// </summary>
        string classid;
        /// <summary>
        /// Text after '&amp;' in the URL, or empty when there is none.
        /// </summary>
        string tid;
        /// <summary>
        /// Offset most recently set by the paging handlers, kept between 0 and sv.ScrollableHeight.
        /// </summary>
        double glbp;
        /// <summary>
        /// The whole decrypted class document. It is set when parsing succeeds and set to null on
        /// each failure path.
        /// </summary>
        XDocument doc;
        /// <summary>
        /// A separate document built from the current student's tests element. It holds the
        /// t1/t2/t3 rows and the t1s/t2s/t3s averages.
        /// </summary>
        XDocument d2;
        /// <summary>
        /// Screen height captured in the constructor.
        /// </summary>
        double sh;
        /// <summary>
        /// Continues loading after the download, in a fixed order: login check, then decryption and
        /// parsing, then building the report.
        /// </summary>
        private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Indexing IsolatedStorageSettings with a key that is not stored throws, so the catch
            // turns "never logged in" into an empty id.
            try
            {
                myuserid = siteSettings["bwuserid"].ToString();
            }

            catch { myuserid = ""; }

            // An empty stored id stops here with a login prompt, before the downloaded text is
            // used.
            if (myuserid == "")
            {
                PgUp.IsEnabled = false;
                PgDn.IsEnabled = false;

                HtmlPage.Window.Alert("You need to login to the system first.");
                doc = null;
                return;
            }

            // The key comes from a fixed passphrase and is passed with the downloaded text to
            // Hashing.Decrypt.
            byte[] key = Hashing.GetHashKey("DATA_FILE_PASSPHRASE_PLACEHOLDER");

            try
            {
                // A failed download (where reading e.Result throws) and any exception from Decrypt
                // or Parse all end in the catch below. A wrong class folder therefore shows the
                // same "Invalid class ID." alert as bad data.
                doc = XDocument.Parse(Hashing.Decrypt(key, e.Result));
            }

            catch
            {
                PgUp.IsEnabled = false;
                PgDn.IsEnabled = false;

                HtmlPage.Window.Alert("Invalid class ID.");
                doc = null;
                return;
            }

            // Reached only with a non-empty user id and a parsed doc, and processStud needs both.
            processStud(myuserid);
        }

        /// <summary>
        /// Builds the whole report into rpt1 from doc for one user id. d2 and the weights must be
        /// set before any section. Sections are appended one after another, so each section's
        /// header is rpt1.Children.Last() while it is being filled.
        /// </summary>
        private void processStud(string uid)
        {
            // An empty id adds nothing and leaves rpt1 as it is.
            if (uid == "") return;

            // Lazy query that runs at ElementAt(0) below. It matches id elements whose u attribute
            // equals myuserid and takes their tests child. An id element without a u attribute
            // throws when the query runs.
            var tests = doc.Descendants("id")
                .Where(c => c.Attribute("u").Value == myuserid)
                    .Select(c => c.Element("tests"));

            try
            {
                // If no student matches, ElementAt(0) throws to the outer catch, which shows the
                // login alert. Parsing the element's text gives d2 its own document rooted at
                // tests.
                d2 = XDocument.Parse(tests.ElementAt(0).ToString());

                // Each query yields the v attribute of every matching element, and only the first
                // is used below. They stay lazy until that ElementAt(0).
                var v1 = d2.Descendants("t1s").Select(c => c.Attribute("v").Value);
                var v2 = d2.Descendants("t2s").Select(c => c.Attribute("v").Value);
                var v3 = d2.Descendants("t3s").Select(c => c.Attribute("v").Value);
               
                // The same student, projected to name, teacher, class and password attributes.
                // Casting a missing attribute to string gives null instead of throwing.
                var records = doc.Descendants("id")
                    .Where(c => c.Attribute("u").Value == uid)
                    .Select(c => new
                    {
                        fn = (string)c.Attribute("fn"),
                        ln = (string)c.Attribute("ln"),
                        tu = (string)c.Attribute("tu"),
                        tln = (string)c.Attribute("tln"),
                        tfn = (string)c.Attribute("tfn"),
                        cl = (string)c.Attribute("cl"),
                        pwd = (string)c.Attribute("pwd")
                    });

                try //set global values
                {
                    // Each of these lines can throw on an empty sequence. The empty catch then
                    // leaves the remaining xrec fields unset without stopping the report.
                    xrec.n = records.ElementAt(0).fn + " " + records.ElementAt(0).ln;
                    xrec.u = uid;
                    xrec.cl = records.ElementAt(0).cl;
                    xrec.tn = records.ElementAt(0).tfn + " " + records.ElementAt(0).tln;
                    xrec.tid = records.ElementAt(0).tu;
                    xrec.pwd = records.ElementAt(0).pwd;
                }
                catch { }

                // These reads sit outside that swallowing try, so an empty records sequence throws
                // here to the outer catch.
                ln.Text = records.ElementAt(0).ln;
                fn.Text = ", " + records.ElementAt(0).fn;
                cl.Text = xrec.cl;
                tln.Text = records.ElementAt(0).tln;
                tfn.Text = records.ElementAt(0).tfn;
                lblc.Text = "Class: ";
                lbli.Text = "Instructor: ";
                // Shows the student block only after its texts are filled.
                stud.Opacity = 1;


                // Element names read from each row for the five mark columns, in order k, a, c, t,
                // m. A category missing from thdet falls back to "m", so that column repeats the m
                // mark.
                string cat1 = "k";
                string cat2 = "a";
                string cat3 = "c";
                string cat4 = "t";
                string cat5 = "m";

                // Category weights from thdet's w attributes. An empty value means the category is
                // missing or its weight was "0".
                string x1wt = "";
                string x2wt = "";
                string x3wt = "";
                string x4wt = "";
                string x5wt = "";

                // Column captions from thdet's wt attributes.
                string x1wtpst = "";
                string x2wtpst = "";
                string x3wtpst = "";
                string x4wtpst = "";
                string x5wtpst = "";

                try
                {
                    // A missing element anywhere on this path, or a missing attribute, throws and
                    // is caught below. If w is present but wt is missing, x1wt keeps its value
                    // while cat1 still falls back to "m".
                    x1wt = doc.Element("smarks").Element("thdet").Element("k").Attribute("w").Value;
                    x1wtpst = doc.Element("smarks").Element("thdet").Element("k").Attribute("wt").Value;
                    // A zero weight is blanked here, as it is for the a, c and t categories.
                    if (x1wt == "0") x1wt = "";
                }

                catch
                {
                    cat1 = "m";
                }
                
                try
                {
                    // An empty x2wt later hides two columns in every header and row: the a column
                    // and the k column.
                    x2wt = doc.Element("smarks").Element("thdet").Element("a").Attribute("w").Value;
                    x2wtpst = doc.Element("smarks").Element("thdet").Element("a").Attribute("wt").Value;
                    if (x2wt == "0") x2wt = "";
                }
                catch
                {
                    cat2 = "m";
                }
                
                try
                {
                    // An empty x3wt later hides the c column in every header and row.
                    x3wt = doc.Element("smarks").Element("thdet").Element("c").Attribute("w").Value;
                    x3wtpst = doc.Element("smarks").Element("thdet").Element("c").Attribute("wt").Value;
                    if (x3wt == "0") x3wt = "";
                }
                catch
                {
                    cat3 = "m";
                }
                
                try
                {
                    // An empty x4wt later hides the t column in every header and row.
                    x4wt = doc.Element("smarks").Element("thdet").Element("t").Attribute("w").Value;
                    x4wtpst = doc.Element("smarks").Element("thdet").Element("t").Attribute("wt").Value;
                    if (x4wt == "0") x4wt = "";
                }
                catch
                {
                    cat4 = "m";
                }

                try
                {
                    // The m category has no fallback and no "0" check. A missing value leaves both
                    // of its caption parts empty.
                    x5wt = doc.Element("smarks").Element("thdet").Element("m").Attribute("w").Value;
                    x5wtpst = doc.Element("smarks").Element("thdet").Element("m").Attribute("wt").Value;
                }
                catch { }
                
                // Section averages. Each stays empty when d2 has no t1s/t2s/t3s element, because
                // ElementAt(0) on an empty sequence throws and the catch ignores it. An empty or
                // "NA" average suppresses that section.
                string t1avg = "";
                string t2avg = "";
                string ftavg = "";
                try
                {
                    t1avg = v1.ElementAt(0);
                }
                catch { }
                try
                {
                    t2avg = v2.ElementAt(0);
                }
                catch { }
                try
                {
                    ftavg = v3.ElementAt(0);
                }
                catch { }

                // Clears earlier content, so calling this again replaces the report instead of
                // appending a second one.
                rpt1.Children.Clear();

                // Test 1 section: a spacer, a header, one row per t1 element, then the average.
                if (t1avg != "" && t1avg != "NA")
                {
                    // 20-pixel spacer above the header.
                    rpt1.Children.Add(new TextBlock());
                    (rpt1.Children.Last() as TextBlock).Height = 20;

                    // Every cast in this block uses rpt1.Children.Last(). That is the header only
                    // until the first row is added, so the header is filled completely before any
                    // row.
                    rpt1.Children.Add(new DMmhControl());
                    // Headers hide columns from the weights: t when x4wt is empty, c when x3wt is
                    // empty, and both a and k when x2wt is empty. In that last case the
                    // description widens by 60.
                    if (x4wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bht.Visibility = Visibility.Collapsed;
                    }

                    if (x3wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bhc.Visibility = Visibility.Collapsed;
                    }

                    if (x2wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bha.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhk.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhDesc.Width += 60;
                        (rpt1.Children.Last() as DMmhControl).hDesc.Width += 60;
                    }

                    TextBlock tt1 = new TextBlock();
                    TextBlock tt2 = new TextBlock();
                    TextBlock tt3 = new TextBlock();
                    TextBlock tt4 = new TextBlock();
                    TextBlock tt5 = new TextBlock();
                    TextBlock tt6 = new TextBlock();
                    TextBlock tt7 = new TextBlock();
                    tt1.Text = "Date";
                    // Title from the first ttl element and its p attribute. For example, text
                    // "Unit 1" with p "30" gives "Unit 1 (30%) of Term Mark". A missing ttl
                    // element or p attribute throws to the outer catch, and the report stops with
                    // what is already added.
                    tt2.Text = doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(0).Value + " (" + doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(0).Attribute("p").Value + "%) of Term Mark";

                    tt1.Height = 16;
                    tt1.Margin = new Thickness(0, 8, 0, 8);
                    tt2.Height = 16;
                    tt2.Margin = new Thickness(0, 8, 0, 8);
                    // Dark green (0, 102, 0) for section titles.
                    tt2.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 102, 0));
                    tt3.TextAlignment = TextAlignment.Center;
                    tt4.TextAlignment = TextAlignment.Center;
                    tt5.TextAlignment = TextAlignment.Center;
                    tt6.TextAlignment = TextAlignment.Center;
                    tt7.TextAlignment = TextAlignment.Center;
                    // Two-line captions: the wt text, then the weight in brackets. For example, wt
                    // "K" with w "25" gives "K" over "(25%)".
                    tt3.Text = x1wtpst + "\r\n(" + x1wt + "%)";
                    tt4.Text = x2wtpst + "\r\n(" + x2wt + "%)";
                    tt5.Text = x3wtpst + "\r\n(" + x3wt + "%)";
                    tt6.Text = x4wtpst + "\r\n(" + x4wt + "%)";
                    tt7.Text = x5wtpst + "\r\n(" + x5wt + "%)";

                    (rpt1.Children.Last() as DMmhControl).hDate.Children.Add(tt1);
                    (rpt1.Children.Last() as DMmhControl).hDesc.Children.Add(tt2);
                    (rpt1.Children.Last() as DMmhControl).hk.Children.Add(tt3);
                    (rpt1.Children.Last() as DMmhControl).ha.Children.Add(tt4);
                    (rpt1.Children.Last() as DMmhControl).hc.Children.Add(tt5);
                    (rpt1.Children.Last() as DMmhControl).ht.Children.Add(tt6);
                    (rpt1.Children.Last() as DMmhControl).hm.Children.Add(tt7);

                    // Test 1 rows. Date and desc come from fixed child names. The five marks come
                    // from the category names chosen above, so a fallen-back category reads the m
                    // child.
                    var xt1 = d2.Descendants("t1")
                                .Select(c => new testrec
                                {
                                    date = (string)c.Element("date"),
                                    desc = (string)c.Element("desc"),
                                    k = (string)c.Element(cat1),
                                    a = (string)c.Element(cat2),
                                    c = (string)c.Element(cat3),
                                    t = (string)c.Element(cat4),
                                    m = (string)c.Element(cat5)
                                });

                    List<DMmdet> dmd = new List<DMmdet>();

                    // Count() and ElementAt(i) each re-run the lazy query, so each row gets a
                    // freshly built testrec as its DataContext.
                    for (int i = 0; i < xt1.Count(); i++)
                    {
                        dmd.Add(new DMmdet());
                        // Every row is a fixed 720 by 20.
                        dmd[i].Width = 720;
                        dmd[i].Height = 20;
                        dmd[i].DataContext = xt1.ElementAt(i);
                        rpt1.Children.Add(dmd[i]);

                        // Each row hides the same columns as its header so that the cells line up.
                        if (x4wt == "")
                            (rpt1.Children.Last() as DMmdet).bt.Visibility = Visibility.Collapsed;
                        if (x3wt == "")
                            (rpt1.Children.Last() as DMmdet).bc.Visibility = Visibility.Collapsed;
                        if (x2wt == "")
                        {
                            (rpt1.Children.Last() as DMmdet).ba.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bk.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bDesc.Width += 60;
                            (rpt1.Children.Last() as DMmdet).Desc.Width += 60;
                        }
                    }
                    TextBlock ra1 = new TextBlock();
                    ra1.Text = t1avg + "%";
                    // The left margin puts the average under the last column: 660, minus 124 for
                    // each of x4wt, x3wt and x2wt that is empty. With t and c hidden, 660 - 124 -
                    // 124 = 412.
                    ra1.Margin = new Thickness(660 - (x4wt == "" ? 124 : 0) - (x3wt == "" ? 124 : 0) - (x2wt == "" ? 124 : 0), 0, 20, 0);
                    ra1.Width = 60;
                    ra1.TextAlignment = TextAlignment.Right;

                    rpt1.Children.Add(ra1);
                }

                // Test 2 section. It has the same layout as test 1 but uses the t2 rows, the
                // second ttl title and t2avg.
                if (t2avg != "" && t2avg != "NA")
                {
                    rpt1.Children.Add(new TextBlock());
                    (rpt1.Children.Last() as TextBlock).Height = 20;

                    rpt1.Children.Add(new DMmhControl());
                    if (x4wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bht.Visibility = Visibility.Collapsed;
                    }
                    if (x3wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bhc.Visibility = Visibility.Collapsed;
                    }
                    if (x2wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bha.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhk.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhDesc.Width += 60;
                        (rpt1.Children.Last() as DMmhControl).hDesc.Width += 60;
                    }

                    TextBlock tt1 = new TextBlock();
                    TextBlock tt2 = new TextBlock();
                    TextBlock tt3 = new TextBlock();
                    TextBlock tt4 = new TextBlock();
                    TextBlock tt5 = new TextBlock();
                    TextBlock tt6 = new TextBlock();
                    TextBlock tt7 = new TextBlock();
                    tt1.Text = "Date";
                    // Second ttl element. With fewer than two, this throws to the outer catch.
                    tt2.Text = doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(1).Value + " (" + doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(1).Attribute("p").Value + "%) of Term Mark";

                    tt1.Height = 16;
                    tt1.Margin = new Thickness(0, 8, 0, 8);
                    tt2.Height = 16;
                    tt2.Margin = new Thickness(0, 8, 0, 8);
                    tt2.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 102, 0));
                    tt3.TextAlignment = TextAlignment.Center;
                    tt4.TextAlignment = TextAlignment.Center;
                    tt5.TextAlignment = TextAlignment.Center;
                    tt6.TextAlignment = TextAlignment.Center;
                    tt7.TextAlignment = TextAlignment.Center;
                    tt3.Text = x1wtpst + "\r\n(" + x1wt + "%)";
                    tt4.Text = x2wtpst + "\r\n(" + x2wt + "%)";
                    tt5.Text = x3wtpst + "\r\n(" + x3wt + "%)";
                    tt6.Text = x4wtpst + "\r\n(" + x4wt + "%)";
                    tt7.Text = x5wtpst + "\r\n(" + x5wt + "%)";

                    (rpt1.Children.Last() as DMmhControl).hDate.Children.Add(tt1);
                    (rpt1.Children.Last() as DMmhControl).hDesc.Children.Add(tt2);
                    (rpt1.Children.Last() as DMmhControl).hk.Children.Add(tt3);
                    (rpt1.Children.Last() as DMmhControl).ha.Children.Add(tt4);
                    (rpt1.Children.Last() as DMmhControl).hc.Children.Add(tt5);
                    (rpt1.Children.Last() as DMmhControl).ht.Children.Add(tt6);
                    (rpt1.Children.Last() as DMmhControl).hm.Children.Add(tt7);

                    // Test 2 rows, built like the test 1 rows from the same category names.
                    var xt2 = d2.Descendants("t2")
                                .Select(c => new testrec
                                {
                                    date = (string)c.Element("date"),
                                    desc = (string)c.Element("desc"),
                                    k = (string)c.Element(cat1),
                                    a = (string)c.Element(cat2),
                                    c = (string)c.Element(cat3),
                                    t = (string)c.Element(cat4),
                                    m = (string)c.Element(cat5)
                                });

                    List<DMmdet> dmd = new List<DMmdet>();

                    for (int i = 0; i < xt2.Count(); i++)
                    {
                        dmd.Add(new DMmdet());
                        dmd[i].Width = 720;
                        dmd[i].Height = 20;
                        dmd[i].DataContext = xt2.ElementAt(i);

                        rpt1.Children.Add(dmd[i]);
                        if (x4wt == "")
                            (rpt1.Children.Last() as DMmdet).bt.Visibility = Visibility.Collapsed;
                        if (x3wt == "")
                            (rpt1.Children.Last() as DMmdet).bc.Visibility = Visibility.Collapsed;
                        if (x2wt == "")
                        {
                            (rpt1.Children.Last() as DMmdet).ba.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bk.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bDesc.Width += 60;
                            (rpt1.Children.Last() as DMmdet).Desc.Width += 60;
                        }
                    }
                    TextBlock ra2 = new TextBlock();
                    // Average for the second section, placed by the same margin formula.
                    ra2.Text = t2avg + "%";
                    ra2.Margin = new Thickness(660 - (x4wt == "" ? 124 : 0) - (x3wt == "" ? 124 : 0) - (x2wt == "" ? 124 : 0), 0, 20, 0);
                    ra2.Width = 60;
                    ra2.TextAlignment = TextAlignment.Right;

                    rpt1.Children.Add(ra2);
                }

                // Third section. It uses the t3 rows, the third ttl title and the t3s average held
                // in ftavg.
                if (ftavg != "" && ftavg != "NA")
                {
                    rpt1.Children.Add(new TextBlock());
                    (rpt1.Children.Last() as TextBlock).Height = 20;

                    rpt1.Children.Add(new DMmhControl());
                    if (x4wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bht.Visibility = Visibility.Collapsed;
                    }
                    if (x3wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bhc.Visibility = Visibility.Collapsed;
                    }
                    if (x2wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bha.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhk.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhDesc.Width += 60;
                        (rpt1.Children.Last() as DMmhControl).hDesc.Width += 60;
                    }

                    TextBlock tt1 = new TextBlock();
                    TextBlock tt2 = new TextBlock();
                    TextBlock tt3 = new TextBlock();
                    TextBlock tt4 = new TextBlock();
                    TextBlock tt5 = new TextBlock();
                    TextBlock tt6 = new TextBlock();
                    TextBlock tt7 = new TextBlock();

                    tt1.Text = "Date";
                    // Third ttl element.
                    tt2.Text = doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(2).Value + " (" + doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(2).Attribute("p").Value + "%) of Term Mark";
                    tt1.Height = 16;
                    tt1.Margin = new Thickness(0, 8, 0, 8);
                    tt2.Height = 16;
                    tt2.Margin = new Thickness(0, 8, 0, 8);
                    tt2.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 102, 0));
                    tt3.TextAlignment = TextAlignment.Center;
                    tt4.TextAlignment = TextAlignment.Center;
                    tt5.TextAlignment = TextAlignment.Center;
                    tt6.TextAlignment = TextAlignment.Center;
                    tt7.TextAlignment = TextAlignment.Center;
                    tt3.Text = x1wtpst + "\r\n(" + x1wt + "%)";
                    tt4.Text = x2wtpst + "\r\n(" + x2wt + "%)";
                    tt5.Text = x3wtpst + "\r\n(" + x3wt + "%)";
                    tt6.Text = x4wtpst + "\r\n(" + x4wt + "%)";
                    tt7.Text = x5wtpst + "\r\n(" + x5wt + "%)";

                    (rpt1.Children.Last() as DMmhControl).hDate.Children.Add(tt1);
                    (rpt1.Children.Last() as DMmhControl).hDesc.Children.Add(tt2);
                    (rpt1.Children.Last() as DMmhControl).hk.Children.Add(tt3);
                    (rpt1.Children.Last() as DMmhControl).ha.Children.Add(tt4);
                    (rpt1.Children.Last() as DMmhControl).hc.Children.Add(tt5);
                    (rpt1.Children.Last() as DMmhControl).ht.Children.Add(tt6);
                    (rpt1.Children.Last() as DMmhControl).hm.Children.Add(tt7);

                    // Test 3 rows, built like the other two sections.
                    var xt3 = d2.Descendants("t3")
                                .Select(c => new testrec
                                {
                                    date = (string)c.Element("date"),
                                    desc = (string)c.Element("desc"),
                                    k = (string)c.Element(cat1),
                                    a = (string)c.Element(cat2),
                                    c = (string)c.Element(cat3),
                                    t = (string)c.Element(cat4),
                                    m = (string)c.Element(cat5)
                                });

                    List<DMmdet> dmd = new List<DMmdet>();

                    for (int i = 0; i < xt3.Count(); i++)
                    {
                        dmd.Add(new DMmdet());
                        dmd[i].Width = 720;
                        dmd[i].Height = 20;
                        dmd[i].DataContext = xt3.ElementAt(i);

                        rpt1.Children.Add(dmd[i]);
                        if (x4wt == "")
                            (rpt1.Children.Last() as DMmdet).bt.Visibility = Visibility.Collapsed;
                        if (x3wt == "")
                            (rpt1.Children.Last() as DMmdet).bc.Visibility = Visibility.Collapsed;
                        if (x2wt == "")
                        {
                            (rpt1.Children.Last() as DMmdet).ba.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bk.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bDesc.Width += 60;
                            (rpt1.Children.Last() as DMmdet).Desc.Width += 60;
                        }
                    }
                    TextBlock ra3 = new TextBlock();
                    // Average for the third section, placed by the same margin formula.
                    ra3.Text = ftavg + "%";
                    ra3.Margin = new Thickness(660 - (x4wt == "" ? 124 : 0) - (x3wt == "" ? 124 : 0) - (x2wt == "" ? 124 : 0), 0, 20, 0);
                    ra3.Width = 60;
                    ra3.TextAlignment = TextAlignment.Right;

                    rpt1.Children.Add(ra3);
                }

                // If all three averages are empty or "NA", the report ends here and the term, exam
                // and final parts are skipped.
                if (t1avg == "" || t1avg == "NA")
                {
                    if (t2avg == "" || t2avg == "NA")
                    {
                        if (ftavg == "" || ftavg == "NA")
                        {
                            return;
                        }
                    }
                }

                // Term summary header. Unlike the test headers, its title ends in "of Final Mark"
                // and is bold, and its date cell is a blank 32-pixel block.
                rpt1.Children.Add(new TextBlock());
                (rpt1.Children.Last() as TextBlock).Height = 20;

                rpt1.Children.Add(new DMmhControl());

                if (x4wt == "")
                {
                    (rpt1.Children.Last() as DMmhControl).bht.Visibility = Visibility.Collapsed;
                }
                if (x3wt == "")
                {
                    (rpt1.Children.Last() as DMmhControl).bhc.Visibility = Visibility.Collapsed;
                }
                if (x2wt == "")
                {
                    (rpt1.Children.Last() as DMmhControl).bha.Visibility = Visibility.Collapsed;
                    (rpt1.Children.Last() as DMmhControl).bhk.Visibility = Visibility.Collapsed;
                    (rpt1.Children.Last() as DMmhControl).bhDesc.Width += 60;
                    (rpt1.Children.Last() as DMmhControl).hDesc.Width += 60;
                }
                    TextBlock tt1c = new TextBlock();
                    TextBlock tt2c = new TextBlock();
                    TextBlock tt3c = new TextBlock();
                    TextBlock tt4c = new TextBlock();
                    TextBlock tt5c = new TextBlock();
                    TextBlock tt6c = new TextBlock();
                    TextBlock tt7c = new TextBlock();
                    tt1c.Text = "";
                    tt1c.Height = 32;
                    // The fourth ttl element gives the term title.
                    tt2c.Text = doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(3).Value + " (" + doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(3).Attribute("p").Value + "%) of Final Mark";
                    
                    tt2c.Height = 16;
                    tt2c.Margin = new Thickness(0, 8, 0, 8);
                    tt2c.FontWeight = FontWeights.Bold;
                    tt2c.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 102, 0));
                   
                    tt3c.TextAlignment = TextAlignment.Center;
                    tt4c.TextAlignment = TextAlignment.Center;
                    tt5c.TextAlignment = TextAlignment.Center;
                    tt6c.TextAlignment = TextAlignment.Center;
                    tt7c.TextAlignment = TextAlignment.Center;
                    tt3c.Text = x1wtpst + "\r\n(" + x1wt + "%)";
                    tt4c.Text = x2wtpst + "\r\n(" + x2wt + "%)";
                    tt5c.Text = x3wtpst + "\r\n(" + x3wt + "%)";
                    tt6c.Text = x4wtpst + "\r\n(" + x4wt + "%)";
                    tt7c.Text = x5wtpst + "\r\n(" + x5wt + "%)";

                    (rpt1.Children.Last() as DMmhControl).hDate.Children.Add(tt1c);
                    (rpt1.Children.Last() as DMmhControl).hDesc.Children.Add(tt2c);
                    (rpt1.Children.Last() as DMmhControl).hk.Children.Add(tt3c);
                    (rpt1.Children.Last() as DMmhControl).ha.Children.Add(tt4c);
                    (rpt1.Children.Last() as DMmhControl).hc.Children.Add(tt5c);
                    (rpt1.Children.Last() as DMmhControl).ht.Children.Add(tt6c);
                    (rpt1.Children.Last() as DMmhControl).hm.Children.Add(tt7c);

                // Term row from the student's term element. This query has no inner try, so a
                // missing term element throws at Count() and the outer catch shows the login
                // alert.
                var xtt1 = (from c in doc.Descendants("id")
                            where (c.Attribute("u").Value == uid)
                            select new testrec
                            {
                                // Empty date and a fixed "Term" label for the summary row.
                                date = "",
                                desc = "Term",
                                k = (string)c.Element("term").Element(cat1),
                                a = (string)c.Element("term").Element(cat2),
                                c = (string)c.Element("term").Element(cat3),
                                t = (string)c.Element("term").Element(cat4),
                                m = (string)c.Element("term").Element(cat5)
                            });

                List<DMmdet> dmtt1 = new List<DMmdet>();

                // One row per matching id element.
                for (int i = 0; i < xtt1.Count(); i++)
                {
                    dmtt1.Add(new DMmdet());
                    dmtt1[i].Width = 720;
                    dmtt1[i].Height = 20;
                    dmtt1[i].DataContext = xtt1.ElementAt(i);

                    rpt1.Children.Add(dmtt1[i]);
                    if (x4wt == "")
                        (rpt1.Children.Last() as DMmdet).bt.Visibility = Visibility.Collapsed;
                    if (x3wt == "")
                        (rpt1.Children.Last() as DMmdet).bc.Visibility = Visibility.Collapsed;
                    if (x2wt == "")
                    {
                        (rpt1.Children.Last() as DMmdet).ba.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmdet).bk.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmdet).bDesc.Width += 60;
                        (rpt1.Children.Last() as DMmdet).Desc.Width += 60;
                    }
                }

                // The exam part and the final part each have their own try. A failure in either
                // keeps everything already added and skips only the rest of that part.
                try
                {
                    // A missing exam element throws at Count() below, before any control is added.
                    // The exam part is then skipped and the final part still runs.
                    var xtt2 = (from c in doc.Descendants("id")
                                where (c.Attribute("u").Value == uid)
                                select new testrec
                                {
                                    date = "",
                                    desc = "Final Exam",
                                    k = (string)c.Element("exam").Element(cat1),
                                    a = (string)c.Element("exam").Element(cat2),
                                    c = (string)c.Element("exam").Element(cat3),
                                    t = (string)c.Element("exam").Element(cat4),
                                    m = (string)c.Element("exam").Element(cat5)
                                });

                    List<DMmdet> dmtt2 = new List<DMmdet>();

                    // With no matching student, return ends processStud, so the final-mark part is
                    // skipped too.
                    if (xtt2.Count() < 1)
                    {
                        return;
                    }

                    rpt1.Children.Add(new TextBlock());
                    (rpt1.Children.Last() as TextBlock).Height = 20;

                    rpt1.Children.Add(new DMmhControl());

                    if (x4wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bht.Visibility = Visibility.Collapsed;
                    }
                    if (x3wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bhc.Visibility = Visibility.Collapsed;
                    }
                    if (x2wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bha.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhk.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhDesc.Width += 60;
                        (rpt1.Children.Last() as DMmhControl).hDesc.Width += 60;
                    }


                    TextBlock tt1d = new TextBlock();
                    TextBlock tt2d = new TextBlock();
                    TextBlock tt3d = new TextBlock();
                    TextBlock tt4d = new TextBlock();
                    TextBlock tt5d = new TextBlock();
                    TextBlock tt6d = new TextBlock();
                    TextBlock tt7d = new TextBlock();
                    tt1d.Text = "";
                    tt1d.Height = 32;
                    // The fifth ttl element is the exam title.
                    tt2d.Text = doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(4).Value + " (" + doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(4).Attribute("p").Value + "%) of Final Mark";

                    tt2d.Height = 16;
                    tt2d.Margin = new Thickness(0, 8, 0, 8);
                    tt2d.FontWeight = FontWeights.Bold;
                    tt2d.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 102, 0));

                    tt3d.TextAlignment = TextAlignment.Center;
                    tt4d.TextAlignment = TextAlignment.Center;
                    tt5d.TextAlignment = TextAlignment.Center;
                    tt6d.TextAlignment = TextAlignment.Center;
                    tt7d.TextAlignment = TextAlignment.Center;
                    tt3d.Text = x1wtpst + "\r\n(" + x1wt + "%)";
                    tt4d.Text = x2wtpst + "\r\n(" + x2wt + "%)";
                    tt5d.Text = x3wtpst + "\r\n(" + x3wt + "%)";
                    tt6d.Text = x4wtpst + "\r\n(" + x4wt + "%)";
                    tt7d.Text = x5wtpst + "\r\n(" + x5wt + "%)";

                    (rpt1.Children.Last() as DMmhControl).hDate.Children.Add(tt1d);
                    (rpt1.Children.Last() as DMmhControl).hDesc.Children.Add(tt2d);
                    (rpt1.Children.Last() as DMmhControl).hk.Children.Add(tt3d);
                    (rpt1.Children.Last() as DMmhControl).ha.Children.Add(tt4d);
                    (rpt1.Children.Last() as DMmhControl).hc.Children.Add(tt5d);
                    (rpt1.Children.Last() as DMmhControl).ht.Children.Add(tt6d);
                    (rpt1.Children.Last() as DMmhControl).hm.Children.Add(tt7d);

                    // Exam rows are added after their header, which is the reverse of the order
                    // the header-then-rows casts above would allow mid-loop.
                    for (int i = 0; i < xtt2.Count(); i++)
                    {
                        dmtt2.Add(new DMmdet());
                        dmtt2[i].Width = 720;
                        dmtt2[i].Height = 20;
                        dmtt2[i].DataContext = xtt2.ElementAt(i);

                        rpt1.Children.Add(dmtt2[i]);
                        if (x4wt == "")
                            (rpt1.Children.Last() as DMmdet).bt.Visibility = Visibility.Collapsed;
                        if (x3wt == "")
                            (rpt1.Children.Last() as DMmdet).bc.Visibility = Visibility.Collapsed;
                        if (x2wt == "")
                        {
                            (rpt1.Children.Last() as DMmdet).ba.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bk.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bDesc.Width += 60;
                            (rpt1.Children.Last() as DMmdet).Desc.Width += 60;
                        }
                    }
                }

                catch { }

                try
                {
                    // Final-mark row from the final element. A missing final element throws at
                    // Count(), so the report ends after the exam part.
                    var xtt3 = (from c in doc.Descendants("id")
                                where (c.Attribute("u").Value == uid)
                                select new testrec
                                {
                                    date = "",
                                    desc = "Final Mark",
                                    k = (string)c.Element("final").Element(cat1),
                                    a = (string)c.Element("final").Element(cat2),
                                    c = (string)c.Element("final").Element(cat3),
                                    t = (string)c.Element("final").Element(cat4),
                                    m = (string)c.Element("final").Element(cat5)
                                });

                    // An empty result returns before the spacer or header is added.
                    if (xtt3.Count() < 1)
                    {
                        return;
                    }

                    rpt1.Children.Add(new TextBlock());
                    (rpt1.Children.Last() as TextBlock).Height = 20;

                    rpt1.Children.Add(new DMmhControl());
                    if (x4wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bht.Visibility = Visibility.Collapsed;
                    }
                    if (x3wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bhc.Visibility = Visibility.Collapsed;
                    }
                    if (x2wt == "")
                    {
                        (rpt1.Children.Last() as DMmhControl).bha.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhk.Visibility = Visibility.Collapsed;
                        (rpt1.Children.Last() as DMmhControl).bhDesc.Width += 60;
                        (rpt1.Children.Last() as DMmhControl).hDesc.Width += 60;
                    }

                    TextBlock tt1e = new TextBlock();
                    TextBlock tt2e = new TextBlock();
                    TextBlock tt3e = new TextBlock();
                    TextBlock tt4e = new TextBlock();
                    TextBlock tt5e = new TextBlock();
                    TextBlock tt6e = new TextBlock();
                    TextBlock tt7e = new TextBlock();
                    tt1e.Text = "";
                    tt1e.Height = 32;
                    // The sixth ttl element is used as it is, with no percentage suffix.
                    tt2e.Text = doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(5).Value;

                    tt2e.Height = 16; 
                    tt2e.Margin = new Thickness(0, 8, 0, 8);
                    tt2e.FontWeight = FontWeights.Bold;
                    tt2e.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 102, 0));

                    tt3e.TextAlignment = TextAlignment.Center;
                    tt4e.TextAlignment = TextAlignment.Center;
                    tt5e.TextAlignment = TextAlignment.Center;
                    tt6e.TextAlignment = TextAlignment.Center;
                    tt7e.TextAlignment = TextAlignment.Center;
                    tt3e.Text = x1wtpst + "\r\n(" + x1wt + "%)";
                    tt4e.Text = x2wtpst + "\r\n(" + x2wt + "%)";
                    tt5e.Text = x3wtpst + "\r\n(" + x3wt + "%)";
                    tt6e.Text = x4wtpst + "\r\n(" + x4wt + "%)";
                    tt7e.Text = x5wtpst + "\r\n(" + x5wt + "%)";

                    (rpt1.Children.Last() as DMmhControl).hDate.Children.Add(tt1e);
                    (rpt1.Children.Last() as DMmhControl).hDesc.Children.Add(tt2e);
                    (rpt1.Children.Last() as DMmhControl).hk.Children.Add(tt3e);
                    (rpt1.Children.Last() as DMmhControl).ha.Children.Add(tt4e);
                    (rpt1.Children.Last() as DMmhControl).hc.Children.Add(tt5e);
                    (rpt1.Children.Last() as DMmhControl).ht.Children.Add(tt6e);
                    (rpt1.Children.Last() as DMmhControl).hm.Children.Add(tt7e);

                    List<DMmdet> dmtt3 = new List<DMmdet>();

                    // After this loop the last child is the last final row. Its bm cell then gets
                    // a beige background (227, 223, 196) to mark it.
                    for (int i = 0; i < xtt3.Count(); i++)
                    {
                        dmtt3.Add(new DMmdet());
                        dmtt3[i].Width = 720;
                        dmtt3[i].Height = 20;
                        dmtt3[i].DataContext = xtt3.ElementAt(i);

                        rpt1.Children.Add(dmtt3[i]);
                        if (x4wt == "")
                            (rpt1.Children.Last() as DMmdet).bt.Visibility = Visibility.Collapsed;
                        if (x3wt == "")
                            (rpt1.Children.Last() as DMmdet).bc.Visibility = Visibility.Collapsed;
                        if (x2wt == "")
                        {
                            (rpt1.Children.Last() as DMmdet).ba.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bk.Visibility = Visibility.Collapsed;
                            (rpt1.Children.Last() as DMmdet).bDesc.Width += 60;
                            (rpt1.Children.Last() as DMmdet).Desc.Width += 60;
                        }
                    }
                    (rpt1.Children.Last() as DMmdet).bm.Background = new SolidColorBrush(Color.FromArgb(255, 227, 223, 196));
                }

                catch { }
            }

            catch
            {
                // Outer catch. A failure not caught inside, such as no matching student or a
                // missing ttl or term element, disables paging and shows the login message.
                // Controls already added stay in rpt1.
                PgUp.IsEnabled = false;
                PgDn.IsEnabled = false;

                HtmlPage.Window.Alert("You need to login to the system first.");
            }
        }

        /// <summary>
        /// glbp changes only in these two handlers, so it tracks the offset they last set.
        /// </summary>
        private void PgUp_Click(object sender, RoutedEventArgs e)
        {
            // Moves up one step of sr.
            glbp -= sr;
            // Clamps at the top. For example, glbp 300 becomes -120 and then 0.
            if (glbp < 0) glbp = 0;
            sv.ScrollToVerticalOffset(glbp);
        }

        private void PgDn_Click(object sender, RoutedEventArgs e)
        {
            // Moves down one step of sr.
            glbp += sr;

            // Clamps at the bottom. For example, from 700 with ScrollableHeight 1000, 1120 becomes
            // 1000.
            if (glbp > sv.ScrollableHeight) glbp = sv.ScrollableHeight;
            // Applies the clamped offset so that sv and glbp agree.
            sv.ScrollToVerticalOffset(glbp);
        }
    }
}
