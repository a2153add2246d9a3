/*
 * Joins integer ids into a comma-separated string for SQL IN lists.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace SelroTro.MotoDB.InboundManagement
{
    public static class Utility
    {
        //Konwertuje list "positions" na str oddzielony przecinkiem
        public static string ConvertIdIntoString(List<int> positions)
        {
            if (positions.Count == 0)
            {
                throw new ArgumentException("Przekazana lista nie zawiera elementów - InboundManagement");
            }

            string singlePostIds = "";

            // Each id is appended with a trailing comma that Substring then cuts: [4, 9] gives
            // "4,9," and then "4,9".
            for (int i = 0; i < positions.Count; i++)
            {
                singlePostIds += string.Format("{0},", positions[i]);
            }
            return singlePostIds.Substring(0, singlePostIds.Length - 1);
        }
    }
}
