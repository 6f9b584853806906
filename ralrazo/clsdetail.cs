/*
 * Carries seven string properties with public getters and setters and no other logic, each null
 * until assigned.
 */
using System;


namespace ralrazo
{
    public class clsdetail
    {
        public String fn { get; set; }
        public String ln { get; set; }
        public String tu { get; set; }
        public String tln { get; set; }
        public String tfn { get; set; }
        public String cl { get; set; }
        public String pwd { get; set; }


    }
}
