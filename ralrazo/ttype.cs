/*
 * Holds three settable strings: tt, a date and a description.
 */
using System;


namespace ralrazo
{
    public class ttype
    {
        public String tt { get; set; }
        public String date { get; set; }
        public String description { get; set; }
    }
}
