/*
 * Shows a signed-in student's marks as a chart against the marks of the whole class, using an
 * encrypted XML file for that class. The constructor takes the class ID from the page URL and
 * starts the download. wc_DownloadStringCompleted decrypts the file into doc, reads the user ID
 * kept in site storage, fills the test list through getTests and draws the default test.
 * processTest (one test or the final exam) and processTerm (term marks) gather each category's
 * class marks into the shared xrec record, sorted from highest to lowest, with the mean, the
 * middle value and the student's position, then call initialize. initialize sets the scale fields
 * xb, yb, spredx and spredy, plots the series through plotSeries and calls loadText for the
 * heading; plotSeries is called only after initialize has set that scale.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.Windows.Browser;
using System.Linq;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace ralrazo {
    public partial class Page : UserControl {
        /// <summary>
        /// Pixels per data point across (spredx) and per mark unit upward (spredy); both are set in
        /// initialize and read by plotSeries.
        /// </summary>
        double spredx, spredy;
        /// <summary>
        /// xb and yb are the chart origin in pixels, with yb the height of a mark of 0. glbTicki is
        /// the index in gr.Children where the current x-axis ticks start and glbTCnt is how many
        /// there are, so the next initialize can remove exactly that block.
        /// </summary>
        int xb, yb, gridw, gridh, glbTicki, glbTCnt;
        /// <summary>
        /// Set once the ten y-axis ticks have been added, so they are drawn only on the first full
        /// layout.
        /// </summary>
        bool glbTickUp;
        /// <summary>
        /// Set once the axis lines and checkbox captions exist; later layouts reuse them.
        /// </summary>
        bool glbGridlines = false;
        /// <summary>
        /// classid and tid come from the page URL query. glbtest and glbdate hold the test type
        /// ("t1", "t2", "t3" or "exam") and date last chosen, which btntest_Click reuses when there
        /// is only one test.
        /// </summary>
        string classid, tid, glbtest = "", glbdate = "";
        /// <summary>
        /// Set to 0 when a test is shown and to 1 when term marks are shown.
        /// </summary>
        int glbtype;

        XDocument doc;  // xml definition of classes
        /// <summary>
        /// The student's own tests element, parsed by getTests as a separate document; processTest
        /// finds the student's mark row for a dated test here.
        /// </summary>
        XDocument d2;
        /// <summary>
        /// Read from site storage under "bwuserid"; an empty value means nobody is signed in.
        /// </summary>
        string myuserid;
        /// <summary>
        /// Default test picked by getTests: myttype is 0 for the final exam or 1 to 3 for t1 to t3,
        /// mytdate is its date, and mytno is the index of the last entry of a type.
        /// </summary>
        string mytdate;
        int myttype, mytno;
        WebClient wc = new WebClient();
        /// <summary>
        /// Shared result record that processTest and processTerm fill and that initialize and
        /// loadText read; values from an earlier run stay in it until they are overwritten.
        /// </summary>
        bwgraph xrec = new bwgraph();
        /// <summary>
        /// Per-site persistent settings; the signed-in user ID is read from and cleared in them.
        /// </summary>
        IsolatedStorageSettings siteSettings = IsolatedStorageSettings.SiteSettings;

        public Page() {
            InitializeComponent();
            // Registered before the download starts, so the completion handler is in place when
            // the result arrives.
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);

            var uri = HtmlPage.Window.Eval("location.href").ToString();

            classid = "";
            tid = "";
            // The query is read as "?classid&tid", with i and j pointing just past '?' and '&'.
            // For "page.html?abc&x1", i is 10 and j is 14, so classid is the 3 characters "abc"
            // and tid is "x1". With no '&', the whole rest of the query becomes classid.
            int i = uri.IndexOf('?') + 1;
            int j = uri.IndexOf('&') + 1;
            if (i > 0) {
                if (j > 0) {
                    classid = uri.Substring(i, j - i - 1);
                    tid = uri.Substring(j);
                }
                else {
                    classid = uri.Substring(i);
                }
            }

            // Without a class ID there is no file to fetch, so both view buttons stay off and doc
            // stays null.
            if (classid == "") {
                btntest.IsEnabled = false;
                btnterm.IsEnabled = false;
                HtmlPage.Window.Alert("Invalid class ID.");
                doc = null;
                return;
            }
            // The file is fetched relative to the page from a folder named after the class ID. The
            // random number added as a query makes each request URL differ, so a cached copy is
            // not reused. The result arrives in wc_DownloadStringCompleted.
            wc.DownloadStringAsync(new Uri(classid + "/bwteach.txt?" + new Random().Next(0, 1000000), System.UriKind.Relative));
        }

        /// <summary>
        /// Mean of d; an empty array gives -1 instead of dividing by zero. Example: {80, 60, 70}
        /// sums to 210 and gives 70.
        /// </summary>
        private double getAvg(double[] d) {
            int i;
            double avg = 0;
            if (d.Length == 0) return -1;

            for (i = 0; i < d.Length; i++) {
                avg += d[i];
            }

            return (avg / d.Length);
        }

        /// <summary>
        /// Middle value of an array already sorted from highest to lowest. For an even count it
        /// takes the upper of the two middle elements: {90, 80, 70, 60} gives index 1, value 80. An
        /// empty array reaches d[0] and throws IndexOutOfRangeException.
        /// </summary>
        private double getMed(double[] d) {
            int n = (d.Length - 1) / 2;
            if (n < 0) n = 0;

            return d[n];
        }
        /// <summary>
        /// Same index as getMed, but it returns the position itself. Callers multiply it by spredx
        /// to place the middle-value marker horizontally.
        /// </summary>
        private double getMedi(double[] d) {
            int n = (d.Length - 1) / 2;
            if (n < 0) n = 0;

            return n;
        }

        /// <summary>
        /// Rebuilds the heading panel ttl from xrec as three rows, each a bold right-aligned label
        /// and a value: class, instructor, and the assessment title with its description. Titles
        /// are taken by position from the ttl elements under smarks/ttls: t1 uses the first, t2 the
        /// second, t3 the third and exam the fifth. Any other xrec.tt value, such as "Term", is
        /// shown as it stands.
        /// </summary>
        private void loadText() {
            grp.Height = 280;

            // Student's full name as built by processTest or processTerm.
            comp.Text = xrec.n;
            comp.TextAlignment = TextAlignment.Left;
            comp.Margin = new Thickness(60, 10, 0, 20);

            // Cleared first because loadText runs twice per initialize and again on each new
            // selection; without this the rows would pile up.
            ttl.Children.Clear();

            TextBlock tb1 = new TextBlock();
            TextBlock tb2 = new TextBlock();
            TextBlock tb3 = new TextBlock();
            TextBlock tb4 = new TextBlock();
            TextBlock tb5 = new TextBlock();
            TextBlock tb6 = new TextBlock();
            StackPanel sp1 = new StackPanel();
            StackPanel sp2 = new StackPanel();
            StackPanel sp3 = new StackPanel();

            tb1.TextAlignment = TextAlignment.Right;
            tb3.TextAlignment = TextAlignment.Right;
            tb5.TextAlignment = TextAlignment.Right;

            tb1.Width = 100;
            tb3.Width = 100;
            tb5.Width = 100;

            tb1.FontWeight = FontWeights.Bold;
            tb3.FontWeight = FontWeights.Bold;
            tb5.FontWeight = FontWeights.Bold;

            sp1.Orientation = Orientation.Horizontal;
            sp2.Orientation = Orientation.Horizontal;
            sp3.Orientation = Orientation.Horizontal;

            tb1.Text = "CLASS:  ";
            tb3.Text = "Instructor:  ";
            // Every branch below replaces this default, but it still needs at least one ttl
            // element, or ElementAt(0) throws.
            tb5.Text = (doc.Element("smarks").Element("ttls").Elements("ttl")).ElementAt(0).Value;
            if (xrec.tt == "t1") {
                tb5.Text = (doc.Element("smarks").Element("ttls").Elements("ttl")).ElementAt(0).Value + ":  ";
            }
            else if (xrec.tt == "t2") {
                tb5.Text = (doc.Element("smarks").Element("ttls").Elements("ttl")).ElementAt(1).Value + ":  ";
            }
            else if (xrec.tt == "t3") {
                tb5.Text = (doc.Element("smarks").Element("ttls").Elements("ttl")).ElementAt(2).Value + ":  ";
            }
            else if (xrec.tt == "exam") {
                tb5.Text = (doc.Element("smarks").Element("ttls").Elements("ttl")).ElementAt(4).Value + ":  ";
                // For the exam, the description line becomes the exam's share of the final mark;
                // p="60" gives "(60%) of Final Mark".
                xrec.tt_tn = "(" + (doc.Element("smarks").Element("ttls").Elements("ttl")).ElementAt(4).Attribute("p").Value + "%) of Final Mark";
            }
            else {
                tb5.Text = "" + xrec.tt + ":  ";
            }
            tb2.Text = xrec.cl;
            tb4.Text = xrec.tn;
            tb6.Text = xrec.tt_tn;
            ttl.Width = 400;
            ttl.VerticalAlignment = VerticalAlignment.Center;

            tb6.Width = 300;
            tb6.TextWrapping = TextWrapping.Wrap;

            sp1.Children.Add(tb1);
            sp1.Children.Add(tb2);
            sp2.Children.Add(tb3);
            sp2.Children.Add(tb4);
            sp3.Children.Add(tb5);
            sp3.Children.Add(tb6);

            ttl.Children.Add(sp1);
            ttl.Children.Add(sp2);
            ttl.Children.Add(sp3);
        }

        private double[] str2dblarr(string[] sarr) {
            double[] darr = new double[sarr.Length];
            for (int i = 0; i < sarr.Length; i++) {
                try {
                    darr[i] = Convert.ToDouble(sarr[i]);
                }
                catch {
                }
            }

            return darr;
        }

        /// <summary>
        /// The check handler pairs for k, a, c and t follow one pattern. Checking makes the series'
        /// polyline, middle-value marker, own-mark marker and value label opaque and shows its
        /// legend entry; unchecking reverses that.
        /// </summary>
        private void kchk1_Checked(object sender, System.Windows.RoutedEventArgs e) {
            kpl.Opacity = 100;
            kmed.Opacity = 100;
            myk.Opacity = 100;
            km.Opacity = 100;

            lgnk.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The chart elements are hidden only by opacity, so they keep their place, while the
        /// legend entry is collapsed and frees its space.
        /// </summary>
        private void kchk1_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            kpl.Opacity = 0;
            kmed.Opacity = 0;
            myk.Opacity = 0;
            km.Opacity = 0;

            lgnk.Visibility = Visibility.Collapsed;
        }

        private void achk1_Checked(object sender, System.Windows.RoutedEventArgs e) {
            apl.Opacity = 100;
            amed.Opacity = 100;
            mya.Opacity = 100;
            am.Opacity = 100;

            lgna.Visibility = Visibility.Visible;
        }

        private void achk1_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            apl.Opacity = 0;
            amed.Opacity = 0;
            mya.Opacity = 0;
            am.Opacity = 0;

            lgna.Visibility = Visibility.Collapsed;
        }

        private void cchk1_Checked(object sender, System.Windows.RoutedEventArgs e) {
            cpl.Opacity = 100;
            cmed.Opacity = 100;
            myc.Opacity = 100;
            cm.Opacity = 100;

            lgnc.Visibility = Visibility.Visible;
        }

        private void cchk1_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            cpl.Opacity = 0;
            cmed.Opacity = 0;
            myc.Opacity = 0;
            cm.Opacity = 0;

            lgnc.Visibility = Visibility.Collapsed;
        }

        private void tchk1_Checked(object sender, System.Windows.RoutedEventArgs e) {
            tpl.Opacity = 100;
            tmed.Opacity = 100;
            myt.Opacity = 100;
            tm.Opacity = 100;

            lgnt.Visibility = Visibility.Visible;
        }

        private void tchk1_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            tpl.Opacity = 0;
            tmed.Opacity = 0;
            myt.Opacity = 0;
            tm.Opacity = 0;

            lgnt.Visibility = Visibility.Collapsed;
        }

        #region btntest_Click

        /// <summary>
        /// A click while the test picker is open and nothing is chosen only closes the picker.
        /// </summary>
        private void btntest_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (lbtest.SelectedIndex < 0 && sptest.Opacity > 0) {
                sptest.Opacity = 0;
                return;
            }

            // Login and logout stay off while a test is being chosen; lbtest_SelectionChanged
            // turns them back on.
            btnlogin.IsEnabled = false;
            btnlogout.IsEnabled = false;

            if (lbtest.Items.Count < 1) return;
            // With a single test there is nothing to choose, so it is shown at once using the type
            // and date that getTests left in glbtest and glbdate.
            if (lbtest.Items.Count == 1) {
                processTest(classid, myuserid, glbtest, glbdate);
            }
            else {
                // Otherwise the picker is shown and given focus, and the choice is handled in
                // lbtest_SelectionChanged.
                sptest.Margin = new Thickness(22, 00, 0, 0);
                sptest.Opacity = 0;
                sptest.Opacity = 1;
                lbtest.Focus();
            }
        }

        #endregion

        #region lbtest_SelectionChanged
        /// <summary>
        /// A selection cleared to -1 also raises this event and is ignored.
        /// </summary>
        private void lbtest_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if ((sender as ListBox).SelectedIndex < 0) return;

            // Items are the ttype objects that getTests put into the list, each holding a test
            // type and a date.
            var q1 = (sender as ListBox).SelectedItem as ttype;

            var date = q1.date;
            var tt = q1.tt;

            sptest.Opacity = 0;
            glbtype = 0;

            // Remembered so that a later single-test click shows the same test.
            glbtest = tt;
            glbdate = date;
            btnlogin.IsEnabled = true;
            btnlogout.IsEnabled = true;
            processTest(classid, myuserid, tt, date);
        }

        #endregion

        #region btnterm_Click
        /// <summary>
        /// Closes the test picker if it is open, then shows term marks, which need no date.
        /// </summary>
        private void btnterm_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (sptest.Opacity > 0) {
                sptest.Opacity = 0;
            }

            glbtype = 1;
            processTerm(classid, myuserid);
        }
        #endregion

        /// <summary>
        /// Draws one series on the shared chart; t picks the elements: 0 is k, 1 is a, 2 is c, 3 is
        /// t and 4 is m. ds.d holds the class marks sorted from highest to lowest, and ds.mi is the
        /// student's position in it.
        /// </summary>
        private void plotSeries(bwGData ds, int t) {

            if (t == 0) {
                kpl.Points.Clear();
                for (int i = 0; i < ds.d.Length; i++) {
                    Point q = new Point();
                    // Point i sits i slots right of xb and rises spredy pixels per mark from
                    // baseline yb. With xb 20, spredx 40, spredy 2 and a mark of 75 at i = 3, the
                    // point is (140, 130).
                    q.X = xb + i * spredx;
                    q.Y = yb - ds.d[i] * spredy;

                    kpl.Points.Add(q);
                }
                // When the student has no mark in this series (mi is -1 or past the end), only the
                // line is redrawn and the markers keep their previous place.
                if (ds.d.Length <= ds.mi || ds.mi < 0) return;

                // Markers are centred on their point by subtracting half of mym's width and
                // height; every marker uses mym's size.
                myk.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2, yb - ds.d[ds.mi] * spredy - mym.Height / 2, 0, 0);
                kmed.Margin = new Thickness(xb + getMedi(ds.d) * spredx - mym.Width / 2, yb - getMed(ds.d) * spredy - mym.Height / 2, 0, 0);

                // The value label sits above the own-mark marker, raised by the font size plus 4
                // pixels.
                km.Text = "" + ds.d[ds.mi];
                km.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2,
                    yb - ds.d[ds.mi] * spredy - mym.Height / 2 - km.FontSize - 4, 0, 0);
            }
            else if (t == 1) {
                apl.Points.Clear();
                for (int i = 0; i < ds.d.Length; i++) {
                    Point q = new Point();
                    q.X = xb + i * spredx;
                    q.Y = yb - ds.d[i] * spredy;

                    apl.Points.Add(q);
                }
                if (ds.d.Length <= ds.mi || ds.mi < 0) return;

                mya.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2, yb - ds.d[ds.mi] * spredy - mym.Height / 2, 0, 0);
                amed.Margin = new Thickness(xb + getMedi(ds.d) * spredx - mym.Width / 2, yb - getMed(ds.d) * spredy - mym.Height / 2, 0, 0);

                am.Text = "" + ds.d[ds.mi];
                am.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2,
                    yb - ds.d[ds.mi] * spredy - mym.Height / 2 - am.FontSize - 4, 0, 0);

            }
            else if (t == 2) {
                cpl.Points.Clear();
                for (int i = 0; i < ds.d.Length; i++) {
                    Point q = new Point();
                    q.X = xb + i * spredx;
                    q.Y = yb - ds.d[i] * spredy;

                    cpl.Points.Add(q);
                }
                if (ds.d.Length <= ds.mi || ds.mi < 0) return;

                myc.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2, yb - ds.d[ds.mi] * spredy - mym.Height / 2, 0, 0);
                cmed.Margin = new Thickness(xb + getMedi(ds.d) * spredx - mym.Width / 2, yb - getMed(ds.d) * spredy - mym.Height / 2, 0, 0);

                cm.Text = "" + ds.d[ds.mi];
                cm.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2,
                    yb - ds.d[ds.mi] * spredy - mym.Height / 2 - am.FontSize - 4, 0, 0);

            }
            else if (t == 3) {
                tpl.Points.Clear();
                for (int i = 0; i < ds.d.Length; i++) {
                    Point q = new Point();
                    q.X = xb + i * spredx;
                    q.Y = yb - ds.d[i] * spredy;

                    tpl.Points.Add(q);
                }
                if (ds.d.Length <= ds.mi || ds.mi < 0) return;

                myt.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2, yb - ds.d[ds.mi] * spredy - mym.Height / 2, 0, 0);
                tmed.Margin = new Thickness(xb + getMedi(ds.d) * spredx - mym.Width / 2, yb - getMed(ds.d) * spredy - mym.Height / 2, 0, 0);

                tm.Text = "" + ds.d[ds.mi];
                tm.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2,
                    yb - ds.d[ds.mi] * spredy - mym.Height / 2 - am.FontSize - 4, 0, 0);

            }
            else if (t == 4) {
                mpl.Points.Clear();

                for (int i = 0; i < ds.d.Length; i++) {
                    Point q = new Point();
                    q.X = xb + i * spredx;
                    q.Y = yb - ds.d[i] * spredy;

                    mpl.Points.Add(q);
                }
                if (ds.d.Length <= ds.mi) return;

                mym.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2, yb - ds.d[ds.mi] * spredy - mym.Height / 2, 0, 0);
                mmed.Margin = new Thickness(xb + getMedi(ds.d) * spredx - mym.Width / 2, yb - getMed(ds.d) * spredy - mym.Height / 2, 0, 0);

                mm.Text = "" + ds.d[ds.mi];
                mm.Margin = new Thickness(xb + ds.mi * spredx - mym.Width / 2,
                    yb - ds.d[ds.mi] * spredy - mym.Height / 2 - am.FontSize - 4, 0, 0);
            }
        }

        #region processTest

        /// <summary>
        /// Fills xrec for one assessment; st is "t1", "t2", "t3" or "exam" and sd is its date.
        /// Marks come in categories k, a, c and t plus the main mark m. A first pass reads the
        /// student's marks from the exam child of the student's id entry and gathers every st
        /// element in doc. For tests, or if that pass throws, a second pass instead takes the
        /// student's row for date sd from d2 and only the class rows with that date. Each array is
        /// sorted highest first, so index 0 is the best mark.
        /// </summary>
        private void processTest(string classid, string myuserid, string st, string sd) {
            string strcat1, strcat2, strcat3, strcat4, strcat5;
            // A test needs a date to find its rows; only the exam can go without one.
            if (sd == "" && !st.Equals("exam")) return;

            // The student's id entry, matched by attribute u; its attributes give the names, class
            // and teacher.
            var q1 = from c in doc.Descendants("id") where c.Attribute("u").Value == myuserid
                     select new clsdetail {
                         fn = (string)c.Attribute("fn"),
                         ln = (string)c.Attribute("ln"),
                         tu = (string)c.Attribute("tu"),
                         tln = (string)c.Attribute("tln"),
                         tfn = (string)c.Attribute("tfn"),
                         cl = (string)c.Attribute("cl"),
                         pwd = (string)c.Attribute("pwd")
                     };
            bool isError = false;

            // strcat1 to strcat5 name the child element read for each category; a category missing
            // from thdet falls back to "m".
            strcat1 = "k";
            strcat2 = "a";
            strcat3 = "c";
            strcat4 = "t";
            strcat5 = "m";
            string c1 = "", c2 = "", c3 = "", c4 = "", c5 = "";
            try {
                // w is the category weight. A weight of "0" becomes "" so the category is skipped
                // below, and a missing element or attribute throws into the catch.
                c1 = doc.Element("smarks").Element("thdet").Element("k").Attribute("w").Value;
                c5 = doc.Element("smarks").Element("thdet").Element("k").Attribute("wt").Value;
                if (c1 == "0") c1 = "";
            }
            catch {
                strcat1 = "m";
            }
            try {
                c2 = doc.Element("smarks").Element("thdet").Element("a").Attribute("w").Value;
                c5 = doc.Element("smarks").Element("thdet").Element("a").Attribute("wt").Value;
                if (c2 == "0") c2 = "";
            }
            catch {
                strcat2 = "m";
            }
            try {
                c3 = doc.Element("smarks").Element("thdet").Element("c").Attribute("w").Value;
                c5 = doc.Element("smarks").Element("thdet").Element("c").Attribute("wt").Value;
                if (c3 == "0") c3 = "";
            }
            catch {
                strcat3 = "m";
            }
            try {
                c4 = doc.Element("smarks").Element("thdet").Element("t").Attribute("w").Value;
                c5 = doc.Element("smarks").Element("thdet").Element("t").Attribute("wt").Value;
                if (c4 == "0") c4 = "";
            }
            catch {
                strcat4 = "m";
            }
            try {
                c5 = doc.Element("smarks").Element("thdet").Element("m").Attribute("w").Value;
                c5 = doc.Element("smarks").Element("thdet").Element("m").Attribute("wt").Value;
            }
            catch {
            }


            try {
                // If the user ID has no id entry, ElementAt(0) throws, and the catch leaves the
                // name fields as an earlier call set them.
                xrec.n = q1.ElementAt(0).fn + " " + q1.ElementAt(0).ln;
                xrec.u = myuserid;
                xrec.cl = q1.ElementAt(0).cl;
                xrec.tn = q1.ElementAt(0).tfn + " " + q1.ElementAt(0).tln;
                xrec.tid = q1.ElementAt(0).tu;
                xrec.pwd = q1.ElementAt(0).pwd;
            }
            catch {
            }

            try {
                // The student's own marks, one string per category, from the exam child of the id
                // entry.
                var q = from c in doc.Descendants("id")
                        where c.Attribute("u").Value == myuserid
                        select new testdetail {
                            k = (string)c.Element("exam").Element(strcat1),
                            a = (string)c.Element("exam").Element(strcat2),
                            c = (string)c.Element("exam").Element(strcat3),
                            t = (string)c.Element("exam").Element(strcat4),
                            m = (string)c.Element("exam").Element(strcat5)
                        };

                var tq = q.Skip(0).Take(1);
                var mmed = from c in doc.Descendants(st) where c.Element("m").Value.Trim() != "" orderby Convert.ToDouble(c.Element("m").Value) descending select Convert.ToDouble(c.Element("m").Value);

                xrec.m = new double[mmed.Count()];
                var la = 0;
                for (int i = 0; i < mmed.Count(); i++) {
                    try {
                        xrec.m[la++] = mmed.ElementAt(i);
                    }
                    catch {
                    }
                }
                // Statistics are computed only when there is data: the mean, the element at (n -
                // 1) / 2 as the middle value ({90, 80, 70} gives 80), and the student's position
                // from getIndex, which is -1 if the student's mark is not in the list.
                if (xrec.m.Length > 0) {
                    xrec.m_a = xrec.m.Average();
                    int n = (xrec.m.Length - 1) / 2;
                    if (n < 0) n = 0;
                    xrec.m_m = xrec.m.ElementAt(n);
                    xrec.m_i = getIndex(xrec.m, tq.ElementAt(0).m);
                }
                // A category is gathered only when its weight is set. When the weight is blank,
                // that category's xrec array and statistics keep whatever an earlier call stored.
                if (c1 != "") {
                    var kmed = from c in doc.Descendants(st) where c.Element("k").Value.Trim() != "" orderby Convert.ToDouble(c.Element("k").Value) descending select Convert.ToDouble(c.Element("k").Value);
                    xrec.k = new double[kmed.Count()];
                    la = 0;
                    for (int i = 0; i < kmed.Count(); i++) {
                        try {
                            xrec.k[la++] = kmed.ElementAt(i);
                        }
                        catch {
                        }
                    }
                    if (xrec.k.Length > 0) {
                        xrec.k_a = xrec.k.Average();
                        int n = (xrec.k.Length - 1) / 2;
                        if (n < 0) n = 0;
                        xrec.k_m = xrec.k.ElementAt(n);
                        xrec.k_i = getIndex(xrec.k, tq.ElementAt(0).k);
                    }
                }
                if (c2 != "") {
                    var amed = from c in doc.Descendants(st) where c.Element("a").Value.Trim() != "" orderby Convert.ToDouble(c.Element("a").Value) descending select Convert.ToDouble(c.Element("a").Value);
                    xrec.a = new double[amed.Count()];
                    la = 0;
                    for (int i = 0; i < amed.Count(); i++) {
                        try {
                            xrec.a[la++] = amed.ElementAt(i);
                        }
                        catch {
                        }
                    }
                    if (xrec.a.Length > 0) {
                        xrec.a_a = xrec.a.Average();
                        int n = (xrec.a.Length - 1) / 2;
                        if (n < 0) n = 0;
                        xrec.a_m = xrec.a.ElementAt(n);
                        xrec.a_i = getIndex(xrec.a, tq.ElementAt(0).a);
                    }
                }
                if (c3 != "") {
                    var cmed = from c in doc.Descendants(st) where c.Element("c").Value.Trim() != "" orderby Convert.ToDouble(c.Element("c").Value) descending select Convert.ToDouble(c.Element("c").Value);
                    xrec.c = new double[cmed.Count()];
                    la = 0;
                    for (int i = 0; i < cmed.Count(); i++) {
                        try {
                            xrec.c[la++] = cmed.ElementAt(i);
                        }
                        catch {
                        }
                    }
                    if (xrec.c.Length > 0) {
                        xrec.c_a = xrec.c.Average();
                        int n = (xrec.c.Length - 1) / 2;
                        if (n < 0) n = 0;
                        xrec.c_m = xrec.c.ElementAt(n);
                        xrec.c_i = getIndex(xrec.c, tq.ElementAt(0).c);
                    }
                }
                if (c4 != "") {
                    var tmed = from c in doc.Descendants(st) where c.Element("t").Value.Trim() != "" orderby Convert.ToDouble(c.Element("t").Value) descending select Convert.ToDouble(c.Element("t").Value);
                    xrec.t = new double[tmed.Count()];
                    la = 0;
                    for (int i = 0; i < tmed.Count(); i++) {
                        try {
                            xrec.t[la++] = tmed.ElementAt(i);
                        }
                        catch {
                        }
                    }
                    if (xrec.t.Length > 0) {
                        xrec.t_a = xrec.t.Average();
                        int n = (xrec.t.Length - 1) / 2;
                        if (n < 0) n = 0;
                        xrec.t_m = xrec.t.ElementAt(n);
                        xrec.t_i = getIndex(xrec.t, tq.ElementAt(0).t);
                    }
                }
                // The projection above sets no desc or date, so these take whatever testdetail
                // holds by default.
                xrec.tt_tn = tq.ElementAt(0).desc;
                xrec.tt_d = tq.ElementAt(0).date;
            }
            catch {
                // A failure in the first pass empties the main array, so initialize shows the
                // absent panel unless the second pass refills it; for the exam the second pass
                // does not run.
                isError = true;
                xrec.m = new double[0];
            }
            // Tests always take this second pass, which replaces the first pass's values; the exam
            // enters only after an error, and then the inner test skips it.
            if (st != "exam" || isError) {
                if (st != "exam") {
                    // The student's own row for date sd, taken from d2. If d2 has no st entry with
                    // that date, tq.ElementAt(0) throws further down, and the exception leaves
                    // this method before initialize runs.
                    var q = from c in d2.Descendants(st) where c.Element("date").Value == sd
                            select new testdetail {
                                desc = (string)c.Element("desc"),
                                date = (string)c.Element("date"),
                                k = (string)c.Element("k"),
                                a = (string)c.Element("a"),
                                c = (string)c.Element("c"),
                                t = (string)c.Element("t"),
                                m = (string)c.Element("m")
                            };

                    var tq = q.Skip(0).Take(1);

                    // Only class rows with date sd count. The main mark is sorted by its text
                    // formatted to three whole digits: 95 becomes "095" and 100 becomes "100", so
                    // text order matches number order for marks from 0 to 999. Marks that round to
                    // the same text keep document order, because OrderBy is stable.
                    var mmed = from c in doc.Descendants(st) where c.Element("date").Value == sd && c.Element("m").Value.Trim() != "" orderby string.Format("{0:000}", Convert.ToDouble(((c.Element("m").Value == "") ? "-1" : c.Element("m").Value))) descending select c.Element("m").Value;
                    xrec.m = new double[mmed.Count()];
                    int k = 0;
                    int la;
                    for (la = 0; la < mmed.Count(); la++) {
                        try {
                            // Values are parsed one by one; a value that fails stays 0 in the
                            // array.
                            xrec.m[k++] = Convert.ToDouble(mmed.ElementAt(la));
                        }
                        catch {
                        }
                        xrec.tt_tn = tq.ElementAt(0).desc;
                        xrec.tt_d = tq.ElementAt(0).date;
                    }
                    if (xrec.m.Length > 0) {
                        xrec.m_a = xrec.m.Average();
                        int n = (xrec.m.Length - 1) / 2;
                        if (n < 0) n = 0;
                        xrec.m_m = xrec.m.ElementAt(n);
                        xrec.m_i = getIndex(xrec.m, tq.ElementAt(0).m);
                    }
                    if (c1 != "") {
                        var kmed = from c in doc.Descendants(st) where c.Element("date").Value == sd && c.Element("k").Value.Trim() != "" orderby Convert.ToDouble(c.Element("k").Value) descending select c.Element("k").Value;
                        xrec.k = new double[kmed.Count()];
                        k = 0;
                        for (la = 0; la < kmed.Count(); la++) {
                            try {
                                xrec.k[k++] = Convert.ToDouble(kmed.ElementAt(la));
                            }
                            catch {
                            }
                        }
                        if (xrec.k.Length > 0) {
                            xrec.k_a = xrec.k.Average();
                            int n = (xrec.k.Length - 1) / 2;
                            if (n < 0) n = 0;
                            xrec.k_m = xrec.k.ElementAt(n);
                            xrec.k_i = getIndex(xrec.k, tq.ElementAt(0).k);
                        }
                    }
                    if (c2 != "") {
                        var amed = from c in doc.Descendants(st) where c.Element("date").Value == sd && c.Element("a").Value.Trim() != "" orderby Convert.ToDouble(c.Element("a").Value) descending select c.Element("a").Value;
                        xrec.a = new double[amed.Count()];
                        k = 0;
                        for (la = 0; la < amed.Count(); la++) {
                            try {
                                xrec.a[k++] = Convert.ToDouble(amed.ElementAt(la));
                            }
                            catch {
                            }
                        }
                        if (xrec.a.Length > 0) {
                            xrec.a_a = xrec.a.Average();
                            int n = (xrec.a.Length - 1) / 2;
                            if (n < 0) n = 0;
                            xrec.a_m = xrec.a.ElementAt(n);
                            xrec.a_i = getIndex(xrec.a, tq.ElementAt(0).a);
                        }
                    }
                    if (c3 != "") {
                        var cmed = from c in doc.Descendants(st) where c.Element("date").Value == sd && c.Element("c").Value.Trim() != "" orderby Convert.ToDouble(c.Element("c").Value) descending select c.Element("c").Value;
                        xrec.c = new double[cmed.Count()];
                        k = 0;
                        for (la = 0; la < cmed.Count(); la++) {
                            try {
                                xrec.c[k++] = Convert.ToDouble(cmed.ElementAt(la));
                            }
                            catch {
                            }
                        }
                        if (xrec.c.Length > 0) {
                            xrec.c_a = xrec.c.Average();
                            int n = (xrec.c.Length - 1) / 2;
                            if (n < 0) n = 0;
                            xrec.c_m = xrec.c.ElementAt(n);
                            xrec.c_i = getIndex(xrec.c, tq.ElementAt(0).c);
                        }
                    }
                    if (c4 != "") {
                        var tmed = from c in doc.Descendants(st) where c.Element("date").Value == sd && c.Element("t").Value.Trim() != "" orderby Convert.ToDouble(c.Element("t").Value) descending select c.Element("t").Value;
                        xrec.t = new double[tmed.Count()];
                        k = 0;
                        for (la = 0; la < tmed.Count(); la++) {
                            try {
                                xrec.t[k++] = Convert.ToDouble(tmed.ElementAt(la));
                            }
                            catch {
                            }
                        }
                        if (xrec.t.Length > 0) {
                            xrec.t_a = xrec.t.Average();
                            int n = (xrec.t.Length - 1) / 2;
                            if (n < 0) n = 0;
                            xrec.t_m = xrec.t.ElementAt(n);
                            xrec.t_i = getIndex(xrec.t, tq.ElementAt(0).t);
                        }
                    }
                    xrec.tt_tn = tq.ElementAt(0).desc;
                    xrec.tt_d = tq.ElementAt(0).date;
                }
            }
            // Set last so that loadText picks the title by this type.
            xrec.tt = st;
            initialize();
        }
        #endregion

        /// <summary>
        /// Fills xrec with term marks. It gathers marks per category as processTest does, but over
        /// every term element in doc, with the student's marks from the term child of the student's
        /// id entry. s1 to s4 keep the category names (wt) for the description built at the end. No
        /// try surrounds the gathering, so an id entry without a term child, or an unparsable mark,
        /// throws out of this method before initialize.
        /// </summary>
        private void processTerm(string classid, string myuserid) {
            string st;
            string c1, c2, c3, c4;
            string s1 = "", s2 = "", s3 = "", s4 = "", s5 = "";
            string strcat1, strcat2, strcat3, strcat4, strcat5;

            strcat1 = "k";
            strcat2 = "a";
            strcat3 = "c";
            strcat4 = "t";
            strcat5 = "m";

            c1 = "";
            c2 = "";
            c3 = "";
            c4 = "";
            try {
                c1 = doc.Element("smarks").Element("thdet").Element("k").Attribute("w").Value;
                s1 = doc.Element("smarks").Element("thdet").Element("k").Attribute("wt").Value;
                if (c1 == "0") c1 = "";
            }
            catch {
                strcat1 = "m";
            }
            try {
                c2 = doc.Element("smarks").Element("thdet").Element("a").Attribute("w").Value;
                s2 = doc.Element("smarks").Element("thdet").Element("a").Attribute("wt").Value;
                if (c2 == "0") c2 = "";
            }
            catch {
                strcat2 = "m";
            }
            try {
                c3 = doc.Element("smarks").Element("thdet").Element("c").Attribute("w").Value;
                s3 = doc.Element("smarks").Element("thdet").Element("c").Attribute("wt").Value;
                if (c3 == "0") c3 = "";
            }
            catch {
                strcat3 = "m";
            }
            try {
                c4 = doc.Element("smarks").Element("thdet").Element("t").Attribute("w").Value;
                s4 = doc.Element("smarks").Element("thdet").Element("t").Attribute("wt").Value;
                if (c4 == "0") c4 = "";
            }
            catch {
                strcat4 = "m";
            }
            try {
                s5 = doc.Element("smarks").Element("thdet").Element("m").Attribute("w").Value;
                s5 = doc.Element("smarks").Element("thdet").Element("m").Attribute("wt").Value;
            }
            catch {
            }

            var q1 = from c in doc.Descendants("id") where c.Attribute("u").Value == myuserid select new clsdetail { fn = (string)c.Attribute("fn"), ln = (string)c.Attribute("ln"), tu = (string)c.Attribute("tu"), tln = (string)c.Attribute("tln"), tfn = (string)c.Attribute("tfn"), cl = (string)c.Attribute("cl"), pwd = (string)c.Attribute("pwd") };
            try {
                xrec.n = q1.ElementAt(0).fn + " " + q1.ElementAt(0).ln;
                xrec.u = myuserid;
                xrec.cl = q1.ElementAt(0).cl;
                xrec.tn = q1.ElementAt(0).tfn + " " + q1.ElementAt(0).tln;
                xrec.tid = q1.ElementAt(0).tu;
                xrec.pwd = q1.ElementAt(0).pwd;
            }
            catch {
            }

            var q = from c in doc.Descendants("id")
                    where c.Attribute("u").Value == myuserid
                    select new testdetail {
                        k = (string)c.Element("term").Element(strcat1),
                        a = (string)c.Element("term").Element(strcat2),
                        c = (string)c.Element("term").Element(strcat3),
                        t = (string)c.Element("term").Element(strcat4),
                        m = (string)c.Element("term").Element(strcat5)
                    };

            var tq = q.Skip(0).Take(1);
            st = "term";
            // Term marks of the whole class: every nonblank m under a term element, highest first.
            var mmed = from c in doc.Descendants(st) where c.Element("m").Value.Trim() != "" orderby Convert.ToDouble(c.Element("m").Value) descending select Convert.ToDouble(c.Element("m").Value);
            xrec.m = new double[mmed.Count()];
            int k = 0;
            int la;
            for (la = 0; la < mmed.Count(); la++) {
                try {
                    xrec.m[k++] = mmed.ElementAt(la);
                }
                catch {
                }
            }
            if (xrec.m.Length > 0) {
                xrec.m_a = xrec.m.Average();
                int n = (xrec.m.Length - 1) / 2;
                if (n < 0) n = 0;
                xrec.m_m = xrec.m.ElementAt(n);
                xrec.m_i = getIndex(xrec.m, tq.ElementAt(0).m);
            }
            if (c1 != "") {
                var kmed = from c in doc.Descendants(st) where c.Element("k").Value.Trim() != "" orderby Convert.ToDouble(c.Element("k").Value) descending select Convert.ToDouble(c.Element("k").Value);
                xrec.k = new double[kmed.Count()];
                k = 0;
                for (la = 0; la < kmed.Count(); la++) {
                    try {
                        xrec.k[k++] = kmed.ElementAt(la);
                    }
                    catch {
                    }
                }
                if (xrec.k.Length > 0) {
                    xrec.k_a = xrec.k.Average();
                    int n = (xrec.k.Length - 1) / 2;
                    if (n < 0) n = 0;
                    xrec.k_m = xrec.k.ElementAt(n);
                    xrec.k_i = getIndex(xrec.k, tq.ElementAt(0).k);

                }
            }
            if (c2 != "") {
                var amed = from c in doc.Descendants(st) where c.Element("a").Value.Trim() != "" orderby Convert.ToDouble(c.Element("a").Value) descending select Convert.ToDouble(c.Element("a").Value);
                xrec.a = new double[amed.Count()];
                k = 0;
                for (la = 0; la < amed.Count(); la++) {
                    try {
                        xrec.a[k++] = amed.ElementAt(la);
                    }
                    catch {
                    }
                }
                if (xrec.a.Length > 0) {
                    xrec.a_a = xrec.a.Average();
                    int n = (xrec.a.Length - 1) / 2;
                    if (n < 0) n = 0;
                    xrec.a_m = xrec.a.ElementAt(n);
                    xrec.a_i = getIndex(xrec.a, tq.ElementAt(0).a);
                }
            }
            if (c3 != "") {
                var cmed = from c in doc.Descendants(st) where c.Element("c").Value.Trim() != "" orderby Convert.ToDouble(c.Element("c").Value) descending select Convert.ToDouble(c.Element("c").Value);
                xrec.c = new double[cmed.Count()];
                k = 0;
                for (la = 0; la < cmed.Count(); la++) {
                    try {
                        xrec.c[k++] = cmed.ElementAt(la);
                    }
                    catch {
                    }
                }
                if (xrec.c.Length > 0) {
                    xrec.c_a = xrec.c.Average();
                    int n = (xrec.c.Length - 1) / 2;
                    if (n < 0) n = 0;
                    xrec.c_m = xrec.c.ElementAt(n);
                    xrec.c_i = getIndex(xrec.c, tq.ElementAt(0).c);
                }
            }
            if (c4 != "") {
                var tmed = from c in doc.Descendants(st) where c.Element("t").Value.Trim() != "" orderby Convert.ToDouble(c.Element("t").Value) descending select Convert.ToDouble(c.Element("t").Value);
                xrec.t = new double[tmed.Count()];
                k = 0;

                for (la = 0; la < tmed.Count(); la++) {
                    try {
                        xrec.t[k++] = tmed.ElementAt(la);
                    }
                    catch {
                    }
                }
                if (xrec.t.Length > 0) {
                    xrec.t_a = xrec.t.Average();
                    int n = (xrec.t.Length - 1) / 2;
                    if (n < 0) n = 0;
                    xrec.t_m = xrec.t.ElementAt(n);
                    xrec.t_i = getIndex(xrec.t, tq.ElementAt(0).t);
                }
            }
            // With tt set to "Term", loadText shows this word as the title label.
            xrec.tt = "Term";

            // The fourth ttl element holds the term's share of the final mark in attribute p.
            string termPercent = doc.Element("smarks").Element("ttls").Elements("ttl").ElementAt(3).Attribute("p").Value;
            // Example: with p "40", weights 30, 30, 20 and 20, and names K, A, C and T, the text
            // reads "(40%) of Final Mark - K(30%)", then a line break, then "A(30%) C(20%)
            // T(20%)". The first category's part and the break appear only when at least one of
            // the other three weights is set.
            xrec.tt_tn = "(" + termPercent + "%) of Final Mark" + ((c2 == "" && c3 == "" && c4 == "") ? "" : " - " + s1 + "(" + c1 + "%)\r\n")
                + ((c2 == "") ? "" : s2 + "(" + c2 + "%) ")
                + ((c3 == "") ? "" : s3 + "(" + c3 + "%) ")
                + ((c4 == "") ? "" : s4 + "(" + c4 + "%)");
            xrec.tt_d = "2007-08-08";
            initialize();
        }

        #region wc_DownloadStringCompleted

        /// <summary>
        /// Runs when the class file download ends. The key comes from Hashing.GetHashKey, and the
        /// stored user ID then decides whether anything is shown.
        /// </summary>
        private void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e) {
            byte[] key = Hashing.GetHashKey("DATA_FILE_PASSPHRASE_PLACEHOLDER");

            gr.Margin = new Thickness(20, 0, 0, 0);
            try {
                // A missing settings key throws, which is read as not signed in.
                myuserid = siteSettings["bwuserid"].ToString();
            }
            catch {
                myuserid = "";
            }

            try {
                // A decryption or parsing failure ends here and is reported as a bad class ID. A
                // failed download ends here too, because reading e.Result then throws.
                doc = XDocument.Parse(Hashing.Decrypt(key, e.Result));
            }
            catch {
                doc = null;
                btntest.IsEnabled = false;
                btnterm.IsEnabled = false;
                HtmlPage.Window.Alert("Invalid class ID.");
                return;
            }
            if (myuserid == "") {
                btntest.IsEnabled = false;
                btnterm.IsEnabled = false;
                HtmlPage.Window.Alert("You need to login to the system first.");
                return;
            }
            gr.Margin = new Thickness(20, 0, 0, 0);
            // getTests also parses d2 and picks the default test. When the user ID has no id
            // entry, it returns null and clears myuserid, which the next check reports as not
            // signed in.
            lbtest.ItemsSource = getTests();
            if (myuserid == "") {
                btntest.IsEnabled = false;
                btnterm.IsEnabled = false;
                HtmlPage.Window.Alert("You need to login to the system first.");
                return;
            }
            if (myttype == 0) {
                xrec.tt = "exam";
            }
            xrec.tt_r = -1;
            // A test with no date cannot be looked up, so nothing is drawn; the exam (myttype 0)
            // goes ahead.
            if (mytdate == "" && myttype != 0) return;

            glbtype = 0;
            // Shows the default test chosen by getTests. processTest ends by calling initialize
            // itself, so the next line lays the chart out a second time.
            processTest(classid, myuserid, glbtest, mytdate);
            initialize();
        }
        #endregion

        /// <summary>
        /// Builds the list of assessments for the picker: every t1, t2 and t3 entry from the
        /// student's tests element, then a "Final Exam" entry when the student's exam child has
        /// text. It also sets the default test and copies it to glbtest and glbdate. When an exam
        /// child exists, myttype stays 0 (it is set to 0 only when the exam has text). When there
        /// is no exam child, the latest test is chosen instead.
        /// </summary>
        private List<ttype> getTests() {
            var isError = false;

            List<ttype> li = new List<ttype>();

            var t1q1 = from c in doc.Descendants("id") where c.Attribute("u").Value == myuserid select c.Element("tests");
            try {
                // Parsed as its own document so that later lookups in d2 see only this student's
                // tests. If no id entry matches, ElementAt(0) throws, the user ID is cleared and
                // null is returned.
                d2 = XDocument.Parse(t1q1.ElementAt(0).ToString());
            }
            catch {
                myuserid = "";
                return null;
            }
            // Each test needs date and desc children; a missing one throws when the list is filled
            // below, outside any try.
            var t1q = from d in d2.Descendants("t1") select new ttype { tt = "t1", date = d.Element("date").Value, description = d.Element("desc").Value };
            var t2q = from d in d2.Descendants("t2") select new ttype { tt = "t2", date = d.Element("date").Value, description = d.Element("desc").Value };
            var t3q = from d in d2.Descendants("t3") select new ttype { tt = "t3", date = d.Element("date").Value, description = d.Element("desc").Value };
            // The exam entry takes the current time as its date and "Final Exam" as its text. When
            // the id entry has no exam child, reading .Value throws; this surfaces in the try
            // below and sets isError.
            var examq = from c in doc.Descendants("id") where c.Attribute("u").Value == myuserid && c.Element("exam").Value != "" select new ttype { tt = "exam", date = DateTime.Now.ToString(), description = "Final Exam" };


            for (int i = 0; i < t1q.Count(); i++) li.Add(t1q.ElementAt(i));
            for (int i = 0; i < t2q.Count(); i++) li.Add(t2q.ElementAt(i));
            for (int i = 0; i < t3q.Count(); i++) li.Add(t3q.ElementAt(i));
            try {
                for (int i = 0; i < examq.Count(); i++) {
                    if (examq.ElementAt(i).date != "") {
                        examq.ElementAt(i).description = "Final Exam";
                    }
                    li.Add(examq.ElementAt(i));
                    // Choosing the exam makes it the default, with no date.
                    myttype = 0;
                    mytno = 0;
                    mytdate = "";
                }
            }
            catch {
                isError = true;
            }


            string date1 = "", date2 = "", date3 = "";

            // Without an exam child, the default becomes the latest test by comparing the dates of
            // the last entry of each type as text. Text order matches time order only for
            // fixed-width dates written year first. t3 wins only if strictly later than both
            // others; otherwise t2 wins if later than t1, and t1 takes everything left, including
            // a tie between t1 and t2.
            if (isError) {
                if (t3q.Count() > 0) {
                    mytno = t3q.Count() - 1;
                    date3 = t3q.ElementAt(mytno).date;
                }
                if (t2q.Count() > 0) {
                    mytno = t2q.Count() - 1;
                    date2 = t2q.ElementAt(mytno).date;
                }
                if (t1q.Count() > 0) {
                    mytno = t1q.Count() - 1;
                    date1 = t1q.ElementAt(mytno).date;
                }
                if (date3.CompareTo(date2) > 0 && date3.CompareTo(date1) > 0) {
                    mytdate = date3;
                    myttype = 3;
                    mytno = t3q.Count() - 1;
                }
                else if (date2.CompareTo(date1) > 0) {
                    mytdate = date2;
                    myttype = 2;
                    mytno = t2q.Count() - 1;
                }
                else {
                    mytdate = date1;
                    myttype = 1;
                    mytno = t1q.Count() - 1;
                }
            }
            // With no assessments at all, every button is turned off.
            if (li.Count == 0) {
                btnlogin.IsEnabled = false;
                btnlogout.IsEnabled = false;
                btntest.IsEnabled = false;
                btnterm.IsEnabled = false;
            }
            // myttype 1 gives "t1", and 0 gives "exam".
            string st = "t" + myttype;
            if (myttype == 0) {
                st = "exam";
            }
            glbtest = st;
            glbdate = mytdate;

            return li;
        }

        /// <summary>
        /// Draws the chart from xrec. Each category is wrapped in a bwGData with its array, the
        /// student's index, the mean and the middle value. If the student has no valid position in
        /// the main series, only the heading and the absent panel are shown. Otherwise it removes
        /// the previous x-axis ticks, sets the scale, plots each category that has more than one
        /// mark, and draws the main series, mean line, markers, ticks and heading.
        /// </summary>
        private void initialize() {
            int i;
            var ds1 = new bwGData(xrec.k, xrec.k_i, xrec.k_a, xrec.k_m);

            var as1 = new bwGData(xrec.a, xrec.a_i, xrec.a_a, xrec.a_m);
            var cs1 = new bwGData(xrec.c, xrec.c_i, xrec.c_a, xrec.c_m);
            var ts1 = new bwGData(xrec.t, xrec.t_i, xrec.t_a, xrec.t_m);
            var ms1 = new bwGData(xrec.m, xrec.m_i, xrec.m_a, xrec.m_m);

            loadText();

            // mi must lie inside d; -1 from getIndex means the student's mark is not in the class
            // list.
            if (ms1.d.Length > ms1.mi && ms1.mi >= 0) {
                absentp.Opacity = 0;

                // The x-axis ticks from the previous run form a block of glbTCnt children starting
                // at glbTicki. Removing at that same index glbTCnt times removes the whole block.
                if (glbTicki > 0) {
                    for (i = 0; i < glbTCnt; i++) {
                        gr.Children.RemoveAt(glbTicki);
                    }
                }
            }
            else {
                // The student has no place in the main series, so the chart is left as it was and
                // the absent panel shows.
                absentp.Opacity = 1;
                return;
            }
            gridw = 400;
            gridh = 280;
            xb = 20;
            yb = 280;

            // gridw / ms1.d.Length is integer division done before the result becomes a double, so
            // 7 marks give 57, not 57.14. Likewise spredy is 280 / 100 = 2: a mark of 100 sits at
            // y = 280 - 200 = 80, and a mark of 0 sits on the baseline at 280.
            spredx = gridw / ms1.d.Length;
            spredy = gridh / 100;
            // gridw becomes the x where the axis ends; with 7 marks that is 57 * 7 + 20 = 419.
            gridw = Convert.ToInt32(spredx) * ms1.d.Length + xb;

            try {
                // A category is plotted only with at least two class marks; otherwise its checkbox
                // is unchecked and disabled. An exception here, for example from a series that was
                // never loaded, lands in the catch, which makes the checkbox transparent.
                if (ds1.d.Length > 1) {
                    plotSeries(ds1, 0);
                    kchk1.IsEnabled = true;
                }
                else {
                    kchk1.IsChecked = false;
                    kchk1.IsEnabled = false;
                }
            }
            catch {
                kchk1.Opacity = 0;
            }
            if (kpl.Opacity > 0) {
                kpl.Opacity = 0;
                kpl.Opacity = 1;
            }

            // When a plots, this block also makes the k checkbox visible and opaque, and its catch
            // hides both the k and a checkboxes.
            try {
                if (as1.d.Length > 1) {
                    plotSeries(as1, 1);
                    achk1.IsEnabled = true;
                    kchk1.Visibility = Visibility.Visible;
                    achk1.Visibility = Visibility.Visible;
                    kchk1.Opacity = 1;
                    achk1.Opacity = 1;
                }
                else {
                    achk1.IsChecked = false;
                    achk1.IsEnabled = false;
                }
            }
            catch {
                kchk1.Opacity = 0;
                achk1.Opacity = 0;
                kchk1.Visibility = Visibility.Collapsed;
                achk1.Visibility = Visibility.Collapsed;
            }
            if (apl.Opacity > 0) {
                apl.Opacity = 0;
                apl.Opacity = 1;
            }

            try {
                if (cs1.d.Length > 1) {
                    plotSeries(cs1, 2);
                    cchk1.IsEnabled = true;
                    cchk1.Visibility = Visibility.Visible;
                    cchk1.Opacity = 1;
                }
                else {
                    cchk1.IsChecked = false;
                    cchk1.IsEnabled = false;
                }
            }
            catch {
                cchk1.Opacity = 0;
                cchk1.Visibility = Visibility.Collapsed;
            }
            if (cpl.Opacity == 1) {
                cpl.Opacity = 0;
                cpl.Opacity = 1;
            }

            try {
                if (ts1.d.Length > 1) {
                    plotSeries(ts1, 3);
                    tchk1.IsEnabled = true;
                    tchk1.Visibility = Visibility.Visible;
                    tchk1.Opacity = 1;
                }
                else {
                    tchk1.IsChecked = false;
                    tchk1.IsEnabled = false;
                }
            }
            catch {
                tchk1.Opacity = 0;
                tchk1.Visibility = Visibility.Collapsed;
            }
            if (tpl.Opacity > 0) {
                tpl.Opacity = 0;
                tpl.Opacity = 1;
            }

            // Mean line across the whole chart at the height of the class average; an average of
            // 70 gives y = 280 - 140 = 140.
            ml.X1 = 0;
            ml.X2 = gridw + spredx;
            ml.Y1 = gridh - xrec.m_a * spredy;
            ml.Y2 = ml.Y1;
            ml.Opacity = 1;

            mpl.Points.Clear();
            // The main series is drawn here directly rather than through plotSeries.
            for (i = 0; i < ms1.d.Length; i++) {
                mpl.Points.Add(new Point(xb + i * spredx, yb - ms1.d[i] * spredy));
            }
            mpl.Opacity = 0;
            mpl.Opacity = 1;
            if (ms1.d.Length <= ms1.mi) return;

            mym.Margin = new Thickness(xb + ms1.mi * spredx - mym.Width / 2, yb - ms1.d[ms1.mi] * spredy - mym.Height / 2, 0, 0);
            mym.Opacity = 1;

            // The axes and checkbox captions are created only on the first full layout.
            if (!glbGridlines) {
                // Left and bottom axes as one polyline, from the top-left corner down to the
                // origin and then right to the end of the grid.
                Polyline p1 = new Polyline();
                p1.Points.Add(new Point(0, 0));
                p1.Points.Add(new Point(0, gridh));
                p1.Points.Add(new Point(gridw + spredx, gridh));
                p1.Stroke = new SolidColorBrush(Colors.Black);
                p1.StrokeThickness = 1;
                gr.Children.Add(p1);
                glbGridlines = true;

                string s1 = "", s2 = "", s3 = "", s4 = "";

                // Captions come from the category names in thdet; a name "abc" gives "Abc (A)". An
                // empty or missing name throws into the catch and leaves the caption as it was.
                try {
                    s1 = doc.Element("smarks").Element("thdet").Element("k").Attribute("wt").Value;
                    kchk1.Content = s1.Substring(0, 1).ToUpper() + s1.Substring(1) + " (" + s1.Substring(0, 1).ToUpper() + ")";
                }
                catch {
                }
                try {
                    s2 = doc.Element("smarks").Element("thdet").Element("a").Attribute("wt").Value;
                    achk1.Content = s2.Substring(0, 1).ToUpper() + s2.Substring(1) + " (" + s2.Substring(0, 1).ToUpper() + ")";
                }
                catch {
                }
                try {
                    s3 = doc.Element("smarks").Element("thdet").Element("c").Attribute("wt").Value;
                    cchk1.Content = s3.Substring(0, 1).ToUpper() + s3.Substring(1) + " (" + s3.Substring(0, 1).ToUpper() + ")";
                }
                catch {
                }
                try {
                    s4 = doc.Element("smarks").Element("thdet").Element("t").Attribute("wt").Value;
                    tchk1.Content = s4.Substring(0, 1).ToUpper() + s4.Substring(1) + " (" + s4.Substring(0, 1).ToUpper() + ")";
                }
                catch {
                }
                // The k and a checkboxes are shown together, and only when both names exist.
                if (s1 != "" && s2 != "") {
                    kchk1.Visibility = Visibility.Visible;
                    achk1.Visibility = Visibility.Visible;
                }
                if (s3 != "") {
                    cchk1.Visibility = Visibility.Visible;
                }
                if (s4 != "") {
                    tchk1.Visibility = Visibility.Visible;
                }
            }

            // Records where the new tick block starts and how many ticks it holds, for removal on
            // the next run. One short tick is drawn per class mark; the tick at the student's
            // position, glbTicki + xrec.m_i, is then made three pixels thick.
            glbTicki = gr.Children.Count;
            glbTCnt = ms1.d.Length;
            for (i = 0; i < ms1.d.Length; i++) {
                Line l = new Line();
                l.X1 = xb + i * spredx;
                l.Y1 = yb;
                l.X2 = xb + i * spredx;
                l.Y2 = yb + 3;
                l.Stroke = new SolidColorBrush(Colors.Black);

                l.StrokeThickness = 1;
                gr.Children.Add(l);
            }

            (gr.Children[glbTicki + xrec.m_i] as Line).StrokeThickness = 3;

            // Ten y-axis ticks, one per 10 marks: i = 0 gives y = 280 - 20 = 260 for mark 10, and
            // i = 9 gives 80 for mark 100. They are added once and kept.
            if (!glbTickUp) {
                List<Line> hLine = new List<Line>();
                for (i = 0; i < 10; i++) {
                    hLine.Add(new Line());
                    hLine[i].X1 = -3;
                    hLine[i].Y1 = yb - (i + 1) * 10 * spredy;
                    hLine[i].X2 = 0;
                    hLine[i].Y2 = yb - (i + 1) * 10 * spredy;
                    hLine[i].Stroke = new SolidColorBrush(Colors.Black);
                    hLine[i].StrokeThickness = 1;
                    gr.Children.Add(hLine[i]);
                }
                glbTickUp = true;
            }

            // Middle-value marker of the main series, placed by getMedi and getMed.
            mmed.Margin = new Thickness(xb + getMedi(ms1.d) * spredx - mym.Width / 2, yb - getMed(ms1.d) * spredy - mym.Height / 2, 0, 0);
            mmed.Opacity = 1;

            // Label with the student's mark, placed above the own-mark marker.
            mm.Text = "" + ms1.d[ms1.mi];
            mm.Margin = new Thickness(xb + ms1.mi * spredx - mym.Width / 2,
                yb - ms1.d[ms1.mi] * spredy - mym.Height / 2 - mm.FontSize - 4, 0, 0);
            mm.Opacity = 1;

            // loadText runs a second time, after the chart is complete.
            loadText();
        }

        /// <summary>
        /// Returns the position of the first element of g equal to the number in s, or -1 if none
        /// matches, s cannot be parsed or g is null. With g sorted highest first, equal marks give
        /// the best rank: g {90, 85, 85, 70} with s "85" gives 1. A null s converts to 0 and so
        /// matches a mark of 0.
        /// </summary>
        private int getIndex(double[] g, string s) {
            double d;
            int i;
            int lastrow = -1;

            try {
                d = Convert.ToDouble(s);

                for (i = 0; i < g.Count(); i++) {
                    if (g.ElementAt(i) == d) {
                        lastrow = i;
                        break;
                    }
                }
            }
            catch {
            }

            return lastrow;
        }

        /// <summary>
        /// Turns off every button and hides the legend and the chart; nothing else happens here.
        /// </summary>
        private void btnlogin_Click(object sender, System.Windows.RoutedEventArgs e) {
            btnlogin.IsEnabled = false;
            btnlogout.IsEnabled = false;
            btnterm.IsEnabled = false;
            btntest.IsEnabled = false;
            leg.Opacity = 0;
            legb.Opacity = 0;
            gr.Opacity = 0;

        }

        /// <summary>
        /// Signs out locally: clears the user ID in memory and in site storage, and hides the
        /// chart.
        /// </summary>
        private void btnlogout_Click(object sender, System.Windows.RoutedEventArgs e) {
            myuserid = "";
            comp.Text = "";
            btnterm.IsEnabled = false;
            btntest.IsEnabled = false;
            gr.Opacity = 0;
            try {
                // If writing through the indexer throws, the entry is added instead.
                siteSettings["bwuserid"] = "";
            }
            catch {
                siteSettings.Add("bwuserid", "");
            }

        }
    }  // EOC
}  // EON
