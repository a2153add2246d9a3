/*
 * Holds the process-wide dictionary of address migration failures and writes it out. PrintAllLogs
 * walks the dictionary once, echoing each entry as four coloured console lines while collecting
 * the same lines in a buffer, then writes the buffer to a file in the application base directory
 * and stores its path in LogPath. Migrator instances share this same dictionary through their
 * Errors field, and ClearLogs on a migrator empties it.
 */
using Dapper;
using SelroTro.MotoCls.Models.Entities;
using SelroTro.MotoDB.Extensions;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;

namespace SelroTro.MotoDB.Kontrahent.MigrationHelpers
{
    public static class Contractor_AddressMigrator_Logs
    {
        /// <summary>
        /// Static, so every migrator instance and every run add to one collection until it is
        /// cleared.
        /// </summary>
        public static ConcurrentDictionary<ContractorAddressType, Exception> Errors = new ConcurrentDictionary<ContractorAddressType, Exception>();

        /// <summary>
        /// Null until PrintAllLogs first runs; afterwards it names the most recently written file.
        /// </summary>
        public static string LogPath { get; set; }

        public static void PrintAllLogs()
        {
            int i = 1;
            StringBuilder logStr = new StringBuilder();
            logStr.AppendLine($"Log z dnia: {DateTime.Now.ToLocalTime()}");
            foreach (var kvp in Errors)
            {
                // Entries are numbered from 1 with the total, giving lines such as "kontr_id : 42
                // AddressType:DELIVERY, 3 z 7 ze znalezionych błędów".
                string line1 = $"kontr_id : {kvp.Key}, {i} z {Errors.Count()} ze znalezionych błędów";
                string line2 = $@"Wyjątek  : Typ: {kvp.Value.GetType()}";
                string line3 = "Wiadomość: " + kvp.Value.Message;
                string line4 = "Adress : " + kvp.Key.address.ToString();

                logStr.AppendLine(line1);
                logStr.AppendLine(line2);
                logStr.AppendLine(line3);
                logStr.AppendLine(line4);

                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(line1);
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine(line2);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(line3);
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine(line4);
                i++;
            }

            // Spaces, colons and slashes are taken out of the current time so it can be used in the file
            // name; the format still depends on the culture.
            LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogiMigracja" + DateTime.Now.ToString().Replace(" ", "").Replace(":", "-").Replace("/", "-") + ".logs");
            // An existing file with the same name is overwritten.
            File.WriteAllText(LogPath, logStr.ToString());

        }

    }
}
