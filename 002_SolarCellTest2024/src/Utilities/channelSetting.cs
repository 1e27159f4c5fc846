/*
 * Holds one parsed setting line, made up of a type, a name, a unit and two numeric values.
 */
using System;

namespace telvoTro.Utilities
{
    class channelSetting
    {
        public string VarType { get; set; }
        public string VarName { get; set; }

        public string UnitName { get; set; }
        public double A { get; set; }
        public double B { get; set; }

        /// <summary>
        /// Expects exactly six tab-separated fields and ignores the first. For example,
        /// "x\tT\tTemp\tC\t1.5\t0" gives A 1.5 and B 0. Any other field count leaves every property
        /// unchanged, and double.Parse, which follows the current culture, throws on a malformed
        /// number.
        /// </summary>
        public void PopulateFromString(string setting)
        {
            string[] splitted = setting.Split('\t');

            if (splitted.Length == 6)
            {
                VarType = splitted[1];
                VarName = splitted[2];
                UnitName = splitted[3];
                A = double.Parse(splitted[4]);
                B = double.Parse(splitted[5]);
            }

        }



    }
}
