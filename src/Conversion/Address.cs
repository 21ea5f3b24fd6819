/*
 * Holds three public string fields, each starting empty rather than null.
 */
using System;

namespace TULP2G.Conversion
{
    public class Address
    {
        public string Type = "";

        public string Value = "";

        public string NPI = "";
    }
}
