/*
 * Groups public strings with five sets of fields named k, a, c, t and m, each a double array
 * followed by an int and two doubles, the same shape that bwGData carries.
 */
using System.Windows;

using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace ralrazo
{
    public class bwgraph
    {
        
        public string n;
        public string u;
        public string cl;
         public string tn;
         public string tid;
       
        public string tt;  
        public string tt_tn;
        public string tt_d;  
        public int tt_r;
        public int tt_tt;
        /// <summary>
        /// Nothing here sets any field, so strings and arrays stay null and numbers zero until a
        /// caller assigns them.
        /// </summary>
        public double[] k; 
        public int k_i;
        public double k_a;
        public double k_m;      
        public double[] a;
        public int a_i;
        public double a_a;
        public double a_m; 
        public double[] c;
        public int c_i;
        public double c_a;
        public double c_m;
        public double[] t;
        public int t_i;
        public double t_a;
        public double t_m; 
        public double[] m;
        public int m_i;
        public double m_a;
        public double m_m;
        public string pwd;
    }
}
