/*
 * Plain data record of settable strings: a description, a date and five more single-letter values.
 */
using System;


namespace ralrazo
{
    public class testdetail
    {
        public String desc { get; set; }
        public String date { get; set; }
        public String k { get; set; }
        public String a { get; set; }
        public String c { get; set; }
        public String t { get; set; }
        public String m { get; set; }
    }
}
