/*
 * Copies each contractor's general, delivery and invoice addresses from columns of the kontrahent
 * table into new address records, and can remove those records again. Constructing an instance
 * registers user country codes and runs Migrate at once. Migrate pages through contractor ids in
 * batches of 100, loads and normalizes the three address kinds per batch, then in parallel passes
 * each non-empty address to ContractorECommerceDBCommands.CreateNewAddress and keeps the returned
 * ids. Those ids can be exported to and restored from JSON, and DeleteNewlyCreatedAddresses
 * removes them in one statement. Errors ends up referring to the static dictionary in
 * Contractor_AddressMigrator_Logs.
 */
using Dapper;
using SelroTro.MotoCls.Common.CountryCodes;
using SelroTro.MotoCls.Models.Entities;
using SelroTro.MotoDB.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace SelroTro.MotoDB.Kontrahent.MigrationHelpers
{
    public class Contractor_AddressMigrator
    {
        /// <summary>
        /// Ascending contractor ids collected by Migrate page by page; null until Migrate or
        /// ClearLogs runs.
        /// </summary>
        private List<int> contractors_ids;
        /// <summary>
        /// Ids of address rows returned by CreateNewAddress; null until set by Migrate, ClearLogs
        /// or RestoreAddressIdsFromJson, and read by the JSON export and the delete method.
        /// </summary>
        private List<int> newlyCreatedAddressesIds;

        /// <summary>
        /// The constructor swaps this for the static Contractor_AddressMigrator_Logs.Errors, so
        /// both names then refer to one collection.
        /// </summary>
        public ConcurrentDictionary<ContractorAddressType, Exception> Errors = new ConcurrentDictionary<ContractorAddressType, Exception>();
        /// <summary>
        /// Accumulates timing and count lines written by Migrate; ClearLogs replaces it with an
        /// empty builder.
        /// </summary>
        public System.Text.StringBuilder ProcessMesages = new System.Text.StringBuilder();

        #region Build In methods
        /// <summary>
        /// Country codes are registered first because NormalizeCountryCode, called while Migrate
        /// loads addresses, looks them up; constructing an instance therefore performs the whole
        /// migration against the database.
        /// </summary>
        public Contractor_AddressMigrator()
        {
            this.AddUserCountriesWithCode();
            this.Migrate();
            this.Errors = Contractor_AddressMigrator_Logs.Errors;
        }
        #endregion

        /// <summary>
        /// Clears the shared static dictionary and resets messages and both id lists to empty, so a
        /// later export yields "[]" and the delete has no ids to pass.
        /// </summary>
        public void ClearLogs()
        {
            Contractor_AddressMigrator_Logs.Errors.Clear();
            this.ProcessMesages = new System.Text.StringBuilder();
            this.Errors.Clear();
            this.newlyCreatedAddressesIds = new List<int>();
            this.contractors_ids = new List<int>();
        }

        /// <summary>
        /// Returns "[]" rather than "null" before any ids exist, so the output can always be fed
        /// back to RestoreAddressIdsFromJson.
        /// </summary>
        public string GetNewlyCreatedAdressesIdsJson()
        {
            if (newlyCreatedAddressesIds == null)
            {
                return JsonConvert.SerializeObject(new List<int>());
            }
            return JsonConvert.SerializeObject(newlyCreatedAddressesIds);
        }

        /// <summary>
        /// Replaces the current ids so a later DeleteNewlyCreatedAddresses can undo an earlier run;
        /// the JSON literal null gives a null list, which the delete treats as nothing to do.
        /// </summary>
        public void RestoreAddressIdsFromJson(string json)
        {
            newlyCreatedAddressesIds = JsonConvert.DeserializeObject<List<int>>(json);
        }

        #region private PrintMethdos
        /// <summary>
        /// Only changes the console foreground colour; Migrate itself writes no console text.
        /// </summary>
        private void ConColor(ConsoleColor color)
        {
            Console.ForegroundColor = color;
        }
        #endregion

        public void Migrate()
        {
            Stopwatch stop = new Stopwatch();
            stop.Start();
            // The highest id bounds the paging loop instead of a row count: with a max id of 250
            // and page size 100, offsets 0, 100 and 200 are requested, and when ids have gaps the
            // trailing pages simply come back empty.
            int maxContractorId = this.GetMaxConractorId();
            this.contractors_ids = new List<int>();

            // Page size shared by the id paging above and the address batches below.
            int rowsReceived = 100;
            int offset = 0;
            while (offset < maxContractorId)
            {
                this.contractors_ids.AddRange(this.GetContractorsIDs(offset, rowsReceived));
                offset += rowsReceived;
            }
            stop.Stop();
            ConColor(ConsoleColor.Green);
            ProcessMesages.AppendLine(string.Format("Czas odbierania identyfikatrów kontrahentów: {0}ms", stop.ElapsedMilliseconds));
            ProcessMesages.AppendLine(string.Format("Liczba identyfikatorów : {0}", this.contractors_ids.Count()));
            ConColor(ConsoleColor.White);
            // Restarting zeroes the timer, so the later reported time covers address loading and
            // creation only.
            stop.Restart();
            //Pobranie wszystkich adresów
            List<AddressDB> temp_commonAddresses = new List<AddressDB>();
            List<AddressDB> temp_deliveryAddresses = new List<AddressDB>();
            List<AddressDB> temp_invoiceAddresses = new List<AddressDB>();
            offset = 0;
            while (offset < this.contractors_ids.Count())
            {
                // Batches keep each IN list at 100 ids or fewer; e.g. 250 ids give batches of 100,
                // 100 and 50.
                var kontr_ids = this.contractors_ids.Skip(offset).Take(rowsReceived).ToArray();
                temp_commonAddresses.AddRange(this.GetCommonAddress(kontr_ids));
                temp_deliveryAddresses.AddRange(this.GetDeliveryAddress(kontr_ids));
                temp_invoiceAddresses.AddRange(this.GetInvoiceAddress(kontr_ids));
                offset += rowsReceived;
            }


            // One command object is shared by all parallel workers.
            MotoDB.Kontrahent.Commands.ContractorECommerceDBCommands cmd = new Commands.ContractorECommerceDBCommands();

            ConcurrentBag<AddressDB> allAddr = new ConcurrentBag<AddressDB>();
            // Used only to alternate the console colour between contractors.
            int iter = 0;
            // Caps concurrent CreateNewAddress calls at five.
            ParallelOptions options = new ParallelOptions
            {
                MaxDegreeOfParallelism = 5
            };
            Parallel.ForEach(this.contractors_ids, options, (kontr_id) =>
            {
                if (iter % 2 == 0)
                {
                    this.ConColor(ConsoleColor.Blue);
                }
                else
                {
                    this.ConColor(ConsoleColor.Cyan);
                }

                // SingleOrDefault gives null when the contractor has no row in a result list; each
                // lookup scans the whole list, so cost grows with contractors times addresses.
                AddressDB commonAddr = temp_commonAddresses.Where(a => a.Contractor_Id == kontr_id).SingleOrDefault();
                AddressDB delAddress = temp_deliveryAddresses.Where(a => a.Contractor_Id == kontr_id).SingleOrDefault();
                AddressDB invAddress = temp_invoiceAddresses.Where(a => a.Contractor_Id == kontr_id).SingleOrDefault();


                // Each address kind is handled separately, so a contractor gets from zero to three
                // new address rows.
                if (!commonAddr.IsEmpty())
                {
                    // ConcurrentBag lets several workers add results at once; null results are
                    // filtered out after the loop.
                    allAddr.Add(cmd.CreateNewAddress(commonAddr, kontr_id, AddressType.COMMON));
                }

                if (!delAddress.IsEmpty())
                {
                    allAddr.Add(cmd.CreateNewAddress(delAddress, kontr_id, AddressType.DELIVERY));
                }

                if (!invAddress.IsEmpty())
                {
                    allAddr.Add(cmd.CreateNewAddress(invAddress, kontr_id, AddressType.INVOICE));
                }

                iter++;
            });
            ConColor(ConsoleColor.White);

            // Integer division truncates, so 1999 ms is reported as 1 s.
            ProcessMesages.AppendLine(string.Format("Operację ukończono w {0}s", stop.ElapsedMilliseconds / 1000));
            if (newlyCreatedAddressesIds == null)
            {
                newlyCreatedAddressesIds = new List<int>();
            }
            // Replaces any earlier list, including one restored from JSON, with the ids of the
            // returned addresses, dropping null results.
            newlyCreatedAddressesIds = allAddr.Where(a => a != null).Select(a => a.Id).ToList();
            stop.Stop();
        }
        /// <summary>
        /// Paging values are formatted into the SQL text; ORDER BY keeps page order stable so
        /// consecutive offsets don't overlap, and Dapper's default buffering reads all rows before
        /// the connection is disposed.
        /// </summary>
        public IEnumerable<int> GetContractorsIDs(int offset, int rowsToReturn)
        {
            string getForCommonAddress = string.Format(@"SELECT kontr_id FROM kontrahent
                            ORDER BY kontr_id
                            OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", offset, rowsToReturn);
            try
            {
                using (IDbConnection conn = SVDBManager.OpenConnection())
                {
                    return conn.Query<int>(getForCommonAddress);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public int GetMaxConractorId()
        {
            try
            {
                using (IDbConnection conn = SVDBManager.OpenConnection())
                {
                    return conn.QuerySingleOrDefault<int>("SELECT MAX(kontr_id) FROM kontrahent");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Maps name, street, city, post code, country and phone from the general-address columns;
        /// an empty id array returns an empty list without opening a connection.
        /// </summary>
        [Obsolete("UWAGA -Metoda pobierająca Adresy ogólne kontrahenta z tabeli kontrahent nie zalecam jej stosowania, docelowo adresy będa pobierane z tabeli Address (np. za pomoca ContractorECommerceDBCommands.GetContractorAddress(kontr_id, 'C'))", false)]
        public IEnumerable<AddressDB> GetCommonAddress(int[] kontr_ids)
        {
            if (kontr_ids.Count() < 1)
            {
                return new List<AddressDB>();
            }

            string query = string.Format("" +
                                @"SELECT
                                    kca.kontr_id AS     Contractor_Id,
                                    kca.nazwa AS        Name,
                                    kca.ulica_nr AS     StreetName, 
                                    kca.miejscowosc AS  City,
                                    kca.kod AS          PostCode,
                                    kca.panstwo AS      CountryCode,
                                    kca.telefon AS      PhoneNumber
                                FROM kontrahent kca
                                WHERE
                                kca.kontr_id IN :kontr_ids");
            try
            {
                using (IDbConnection conn = SVDBManager.OpenConnection())
                {
                    var res = conn.Query<AddressDB>(query, new { kontr_ids = kontr_ids });
                    return NormalizeCountryCode(res);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Same shape as GetCommonAddress but reads the f_-prefixed invoice columns and maps no
        /// phone number.
        /// </summary>
        [Obsolete("UWAGA -Metoda pobierająca Adresy Rozliczenia kontrahenta z tabeli kontrahent, docelowo adresy będa pobierane z tabeli Address (np. za pomoca ContractorECommerceDBCommands.GetContractorAddress(kontr_id, 'I'))", false)]
        public IEnumerable<AddressDB> GetInvoiceAddress(int[] kontr_ids)
        {
            if (kontr_ids.Count() < 1)
            {
                return new List<AddressDB>();
            }

            string query = string.Format("" +
            @"SELECT 
                                    kia.kontr_id        AS Contractor_Id,
                                    kia.f_nazwa         AS Name,
                                    kia.f_ulica_nr      AS StreetName,
                                    kia.f_miejscowosc   AS City,
                                    kia.f_kod           AS PostCode,
                                    kia.f_panstwo       AS CountryCode
                              FROM kontrahent kia
                              WHERE
                                    kia.kontr_id IN :kontr_ids ");
            try
            {
                using (IDbConnection conn = SVDBManager.OpenConnection())
                {
                    var res = conn.Query<AddressDB>(query, new { kontr_ids = kontr_ids });
                    return NormalizeCountryCode(res);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Reads the d_-prefixed delivery columns; otherwise matches GetInvoiceAddress.
        /// </summary>
        [Obsolete("UWAGA -Metoda pobierająca Adresy Dostawy kontrahenta z tabeli kontrahent, docelowo adresy będa pobierane z tabeli Address (np. za pomoca ContractorECommerceDBCommands.GetContractorAddress(kontr_id, 'D'))", false)]
        public IEnumerable<AddressDB> GetDeliveryAddress(int[] kontr_ids)
        {
            if (kontr_ids.Count() < 1)
            {
                return new List<AddressDB>();
            }

            string query = string.Format("" +
                                @"SELECT
                                    kda.kontr_id        AS Contractor_Id,
                                    kda.d_nazwa         AS Name,
                                    kda.d_ulica_nr      AS StreetName,
                                    kda.d_miejscowosc   AS City,
                                    kda.d_kod           AS PostCode,
                                    kda.d_panstwo       AS CountryCode
                                FROM kontrahent kda
                                WHERE
                                    kda.kontr_id IN :kontr_ids ");
            try
            {
                using (IDbConnection conn = SVDBManager.OpenConnection())
                {
                    var res = conn.Query<AddressDB>(query, new { kontr_ids = kontr_ids });
                    return NormalizeCountryCode(res);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Changes the AddressDB objects in place and returns the same sequence, which holds
        /// because Dapper's buffered result is a list rather than a query rerun on each
        /// enumeration. Null or empty codes become "POL"; other codes are upper-cased only for the
        /// lookup, so "deu" is replaced by the mapped value when "DEU" is a key and otherwise stays
        /// "deu".
        /// </summary>
        public IEnumerable<AddressDB> NormalizeCountryCode(IEnumerable<AddressDB> addresses)
        {
            foreach (var a in addresses)
            {
                if (string.IsNullOrEmpty(a.CountryCode))
                {
                    a.CountryCode = "POL";
                }
                else
                {
                    string temp = a.CountryCode.ToUpper();
                    if (UserCountryCodes.CountryCodesAlpha3.ContainsKey(temp))
                    {
                        a.CountryCode = UserCountryCodes.CountryCodesAlpha3[temp];
                    }
                }
            }
            return addresses;
        }
        /// <summary>
        /// Fills the UserCountryCodes tables that NormalizeCountryCode reads.
        /// </summary>
        private void AddUserCountriesWithCode()
        {
            UserCountryCodes.AddUserCountriesWithCode();
        }

        /// <summary>
        /// A null list means nothing was migrated or restored, so it returns without opening a
        /// connection; otherwise all ids go into a single DELETE that is committed through the open
        /// transaction.
        /// </summary>
        public void DeleteNewlyCreatedAddresses()
        {
            if (this.newlyCreatedAddressesIds == null)
            {
                return;
            }
            try
            {
                using (IDbConnection conn = SVDBManager.OpenConnection())
                using (IDbTransaction tran = conn.BeginTransaction())
                {
                    conn.ExecuteScalar(@"DELETE FROM address WHERE address_id IN :address_ids",
                        new { address_ids = newlyCreatedAddressesIds.ToArray() });
                    tran.Commit();

                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
