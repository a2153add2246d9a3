/*
 * One changed stock row, with names matching the query's columns for Dapper mapping.
 */
using System;

namespace SelroTro.MotoDB.AktualizacjaStanowMCO
{
    public class OfertaMCO
    {
        public string cyvedor { get; set; }
        public int stan { get; set; }
        public string magazyn { get; set; }
        public DateTime now { get; set; }
    }
}
