using System;

namespace DMmarksRpt
{
    // One row of the marks report, bound by DMrdet.DMmdet.
    public class testrec
    {
        public String date { get; set; }
        public String desc { get; set; }
        public String k { get; set; }
        public String a { get; set; }
        public String c { get; set; }
        public String t { get; set; }
        public String m { get; set; }
    }
}
