/*
 * Reads and writes contractor records and their addresses in a PostgreSQL database through Dapper
 * and Devart commands, with nearly every method opening and disposing its own connection. A
 * contractor lives in the kontrahent table, which also keeps copies of the common, delivery and
 * invoice addresses in plain, d_ and f_ prefixed columns, while the address table keeps one row
 * per contractor and address type. Lookups return Contractor objects whose addresses are filled
 * from the address table. Creation inserts the kontrahent row in a transaction, using generated
 * identifiers and defaults read from settings tables, then inserts the address rows one by one;
 * the DeleteLastContractor flag carries a failed address insert back to CreateNewContractor, which
 * then deletes the new contractor. Updates write only non-null fields, first to kontrahent and
 * then to the address table. The Mode of an instance decides where the technical contractor's id
 * is read from.
 */
using Dapper;
using SelroTro.MotoCls.Models;
using SelroTro.MotoCls.Models.Contractor;
using SelroTro.MotoCls.Models.Entities;
using SelroTro.MotoDB.Extensions;
using SelroTro.MotoDB.Kontrahent.MigrationHelpers;
using SelroTro.Ogolne.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Devart.Data.PostgreSql;
using GALBEVIA.Integrations.BaseLinker.Common.Attributes;
using static GALBEVIA.Integrations.BaseLinker.Common.ExtensionMethods.EnumExtensions;
using GALBEVIA.Integrations.BaseLinker.Common.Config;

namespace SelroTro.MotoDB.Kontrahent.Commands
{
    /// <summary>
    /// Each method opens its own connection, so no two calls share a transaction. The only instance
    /// state is the mode, the message list and the flag that CreateNewAddress and
    /// CreateNewContractor use to signal each other.
    /// </summary>
    public class ContractorECommerceDBCommands
    {
        /// <summary>
        /// CreateNewAddress sets this when an insert fails. CreateNewContractor checks it after
        /// each address it creates and, if set, deletes the new contractor. DeleteContractor clears
        /// it again. CreateNewContractor also clears it before creating its addresses, so a failure
        /// from an earlier direct CreateNewAddress call does not affect a new contractor.
        /// </summary>
        private bool DeleteLastContractor;
        /// <summary>
        /// The constructor sets this to an empty list, so readers never see null unless a caller
        /// assigns null.
        /// </summary>
        public IEnumerable<string> DbChecksMessages { get; set; }
        
        /// <summary>
        /// Decides where GetTechnicalContractorFiliaID reads the technical contractor's id. The
        /// constructor sets BaseLinker, and SetMode can change it at any time.
        /// </summary>
        private ContractorECommerceDBCommandsMode _mode;
        
        public ContractorECommerceDBCommandsMode Mode => _mode;

        public void SetMode(ContractorECommerceDBCommandsMode mode)
        {
            _mode = mode;
        }
        public ContractorECommerceDBCommands()
        {
            DbChecksMessages = new List<string>();
            _mode = ContractorECommerceDBCommandsMode.BaseLinker;
        }
        /// <summary>
        /// Looks up a contractor by the pair of numbers that CreateNewContractor generates. Both
        /// numbers must match the same row, and null is returned when none does.
        /// </summary>
        public Contractor GetContractor(string fiks, string nr_cyvedor)
        {
            return GetContractorPrivate(fiks, nr_cyvedor, "", null, GetContractorFlag.FiksAndCyveDor);
        }
        /// <summary>
        /// Matches on the digits-only nipx column, so the given NIP may contain spaces, dashes or
        /// letters. For example, "PL 123-456-32-18" is searched as 1234563218. When several
        /// contractors share the digits, the first row the database returns wins.
        /// </summary>
        public Contractor GetContractorNip(string nip)
        {
            return GetContractorPrivate("", "", nip, null, GetContractorFlag.NIP);
        }
        public Contractor GetContractor(int kontr_id)
        {
            return GetContractorPrivate("", "", "", kontr_id, GetContractorFlag.ContractorId);
        }

        /// <summary>
        /// Loads each id with its own query, keeps the input order and skips ids that have no row.
        /// Returns null, not an empty array, both for null or empty input and when none of the ids
        /// exist, so callers must check for null.
        /// </summary>
        private Contractor[] GetContractors(int[] kontr_ids)
        {
            if (kontr_ids == null || kontr_ids.Length == 0)
            {
                return null;
            }
            List<Contractor> contractors = new List<Contractor>();
            foreach (var kntrID in kontr_ids)
            {
                Contractor contractor = GetContractorPrivate("", "", "", kntrID, GetContractorFlag.ContractorId);
                if (contractor != null)
                {
                    contractors.Add(contractor);
                }
            }

            if (contractors.Count() == 0)
            {
                return null;
            }

            return contractors.ToArray();
        }
        /// <summary>
        /// Builds one SELECT whose WHERE clause comes from the flag; every caller here passes
        /// exactly one flag. The columns are aliased to Contractor property names so Dapper can map
        /// them. None returns null without touching the database. All four values are bound as
        /// parameters every time, even those the chosen clause does not use.
        /// </summary>
        private Contractor GetContractorPrivate(string fiks = "", string nr_cyvedor = "", string nip = "", int? kontr_id = null, GetContractorFlag condition = GetContractorFlag.None)
        {
            if (condition == GetContractorFlag.None)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ");
            sb.AppendLine("    k.kontr_id AS Id, ");
            sb.AppendLine("    k.nr_cyvedor AS CyvedorNumber, ");
            sb.AppendLine("    k.fiks AS FiksNumber, ");
            sb.AppendLine("    k.nazwa AS Name, ");
            sb.AppendLine("    k.skrot AS ShortName, ");
            sb.AppendLine("    k.nip AS NIP, ");
            sb.AppendLine("    k.telefon AS MainPhoneNumber, ");
            sb.AppendLine("    k.email_1 AS Email ");
            sb.AppendLine("FROM kontrahent k ");
            sb.AppendLine("WHERE ");

            if (condition.HasFlag(GetContractorFlag.FiksAndCyveDor))
            {
                sb.AppendLine("   k.fiks = :fiks AND ");
                sb.AppendLine("   k.nr_cyvedor = :nr_cyvedor ");
            }

            if (condition.HasFlag(GetContractorFlag.ContractorId))
            {
                sb.AppendLine("   k.kontr_id = :id");
            }
            if (condition.HasFlag(GetContractorFlag.NIP))
            {
                sb.AppendLine("   k.nipx = :nipx");
                // Only the digits are compared, which matches how UpdateContractor and
                // CreateNewContractor write nipx.
                nip = new string(nip.Where(c => char.IsDigit(c)).ToArray());
            }
            Contractor contractor;

            try
            {
                using (var con = SVDBManager.OpenConnection())
                {

                    // QueryFirstOrDefault gives null when no row matches and the first row when
                    // several match, which can happen for a NIP.
                    contractor = con.QueryFirstOrDefault<Contractor>(sb.ToString(), new
                    {
                        fiks,
                        nr_cyvedor,
                        nipx = nip,
                        id = kontr_id,
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (contractor == null)
            {
                return null;
            }
            // The three addresses come from the address table, not from the kontrahent columns,
            // and each is read over its own connection. A missing address row makes
            // GetContractorAddress return null before the value is wrapped.
            contractor.CommonAddress = new AddressBase(GetContractorAddress(contractor.Id, AddressType.COMMON));
            contractor.DeliveryAddress = new AddressBase(GetContractorAddress(contractor.Id, AddressType.DELIVERY));
            contractor.InvoiceAddress = new AddressBase(GetContractorAddress(contractor.Id, AddressType.INVOICE));

            return contractor;
        }

        /// <summary>
        /// Reads the common address from the plain address columns of the kontrahent row itself,
        /// not from the address table. BuildingNumber is not selected, so it keeps its default in
        /// the result. Returns null when no contractor has this id.
        /// </summary>
        protected AddressBase GetContractorCommonAddress(int kontr_id)
        {
            string sql = @"SELECT
                                    kca.nazwa           AS Name,
                                    kca.ulica_nr        AS StreetName,
                                    /*kca.nr_mieszkania AS BuildingNumber,*/
                                    kca.miejscowosc     AS City,
                                    kca.kod             AS PostCode,
                                    kca.panstwo         AS CountryCode,
                                    kca.telefon         AS PhoneNumber
                                FROM kontrahent kca
                                WHERE
                                kca.kontr_id = :kontr_id";
            try
            {
                using (var conn = SVDBManager.OpenConnection())
                {
                    return conn.QuerySingleOrDefault<AddressBase>(sql, new
                    {
                        kontr_id
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Works like GetContractorCommonAddress but reads the d_ prefixed delivery columns. The
        /// phone number still comes from the shared telefon column.
        /// </summary>
        protected AddressBase GetContractorDeliveryAddress(int kontr_id)
        {
            string sql = @"SELECT
                                    kda.d_nazwa         AS Name,
                                    kda.d_ulica_nr      AS StreetName,
                                    /*kda.nr_mieszkania AS BuildingNumber,*/
                                    kda.d_miejscowosc   AS City,
                                    kda.d_kod           AS PostCode,
                                    kda.d_panstwo       AS CountryCode,
                                    kda.telefon         AS PhoneNumber
                                FROM kontrahent kda
                                WHERE
                                    kda.kontr_id = :kontr_id";
            try
            {
                using (var conn = SVDBManager.OpenConnection())
                {
                    return conn.QuerySingleOrDefault<AddressBase>(sql, new
                    {
                        kontr_id
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Works like GetContractorCommonAddress but reads the f_ prefixed invoice columns, again
        /// with the shared telefon column as the phone number.
        /// </summary>
        protected AddressBase GetContractorInvoiceAddress(int kontr_id)
        {
            string sql = @"SELECT
                                    kia.f_nazwa         AS Name,
                                    kia.f_ulica_nr      AS StreetName,
                                    /*kia.nr_mieszkania AS BuildingNumber,*/
                                    kia.f_miejscowosc   AS City,
                                    kia.f_kod           AS PostCode,
                                    kia.f_panstwo       AS CountryCode,
                                    kia.telefon         AS PhoneNumber
                              FROM kontrahent kia
                              WHERE
                                    kia.kontr_id = :kontr_id";
            try
            {
                using (var conn = SVDBManager.OpenConnection())
                {
                    return conn.QuerySingleOrDefault<AddressBase>(sql, new
                    {
                        kontr_id
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Reads the one address row of the given type for a contractor. The type is matched in its
        /// ToChar form, the same form CreateNewAddress and UpdateContractorAddress write, so reads
        /// and writes line up. QuerySingleOrDefault returns null when there is no row.
        /// </summary>
        protected AddressDB GetContractorAddress(int kontr_id, AddressType addressType = AddressType.COMMON)
        {
            string sql = @"SELECT
                                    a.address_id     AS Id,
                                    a.address_type   AS AddressTypeStr,
                                    a.kontr_id       AS Contractor_Id,
                                    a.address_name   AS Name,
                                    a.streetname     AS StreetName,
                                    a.buildingnumber AS BuildingNumber,
                                    a.flatnumber     AS FlatNumber,
                                    a.city           AS City,
                                    a.postcode       AS PostCode,
                                    a.countrycode    AS CountryCode,
                                    a.phonenumber    AS PhoneNumber
                                FROM address a
                                WHERE
                                    a.kontr_id = :kontr_id AND
                                    a.address_type = :address_type";
            try
            {
                using (var conn = SVDBManager.OpenConnection())
                {
                    return conn.QuerySingleOrDefault<AddressDB>(sql, new
                    {
                        kontr_id,
                        address_type = addressType.ToChar()
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes an address to the address table and inserts it when the contractor has no row of
        /// this type yet. The first query only tests existence: SELECT 1 maps to true and no row
        /// maps to false. Returns the number of rows updated, or 1 or 0 on the insert path
        /// depending on whether CreateNewAddress succeeded.
        /// </summary>
        public int UpdateContractorAddress(AddressBase address, int kontr_id, AddressType addressType)
        {
            var sql = @"SELECT 1 FROM address WHERE kontr_id = :kontr_id AND address_Type = :address_type";
            using (var conn = SVDBManager.OpenConnection())
            {
                // The command is built on the connection already open, which must be a Devart
                // PgSqlConnection for the cast to work. It is run only on the update path.
                using (var cmd = new PgSqlCommand(sql, (PgSqlConnection)conn))
                {
                    var result = conn.QuerySingleOrDefault<bool>(sql, new { kontr_id, address_type = addressType.ToChar() });

                    if (result)
                    {
                        // Only non-null fields go into SET, so null means "leave unchanged" while
                        // an empty string clears the column. Each piece ends with a comma, and
                        // TrimEnd removes the last one; for example, Name and City alone give
                        // "address_name = :Name," then "city = :City".
                        var sb = new StringBuilder();
                        if (address.Name != null) sb.AppendLine().Append(" address_name    = :Name,");
                        if (address.StreetName != null) sb.AppendLine().Append(" streetname     = :StreetName,");
                        if (address.BuildingNumber != null) sb.AppendLine().Append(" buildingnumber  = :BuildingNumber,");
                        if (address.FlatNumber != null) sb.AppendLine().Append(" flatnumber      = :FlatNumber,");
                        if (address.City != null) sb.AppendLine().Append(" city            = :City,");
                        if (address.PostCode != null) sb.AppendLine().Append(" postcode        = :PostCode,");
                        if (address.CountryCode != null) sb.AppendLine().Append(" countrycode     = :CountryCode,");
                        if (address.PhoneNumber != null) sb.AppendLine().Append(" phonenumber     = :PhoneNumber,");
                        sql = sb.ToString().TrimEnd(',') + Environment.NewLine;
                        if (!String.IsNullOrWhiteSpace(sql))
                        {
                            sql = sql.Insert(0, "UPDATE address SET " + Environment.NewLine);
                            sql += "WHERE kontr_id = :kontr_id AND address_type = :AddressType";
                        }
                        cmd.CommandText = sql;

                        // Parameters are added under the same non-null conditions as the SET
                        // pieces, so every placeholder in the text has a value.
                        if (address.Name != null) cmd.Parameters.AddWithValue("Name", address.Name);
                        if (address.StreetName != null) cmd.Parameters.AddWithValue("StreetName", address.StreetName);
                        if (address.BuildingNumber != null) cmd.Parameters.AddWithValue("BuildingNumber", address.BuildingNumber);
                        if (address.FlatNumber != null) cmd.Parameters.AddWithValue("FlatNumber", address.FlatNumber);
                        if (address.City != null) cmd.Parameters.AddWithValue("City", address.City);
                        if (address.PostCode != null) cmd.Parameters.AddWithValue("PostCode", address.PostCode);
                        if (address.CountryCode != null) cmd.Parameters.AddWithValue("CountryCode", address.CountryCode);
                        if (address.PhoneNumber != null) cmd.Parameters.AddWithValue("PhoneNumber", address.PhoneNumber);
                        // The type is bound under the name AddressType because that is the name
                        // the update's WHERE clause uses, unlike the address_type name of the
                        // existence query.
                        cmd.Parameters.AddWithValue("AddressType", addressType.ToChar());
                        cmd.Parameters.AddWithValue("kontr_id", kontr_id);

                        return cmd.ExecuteNonQuery();
                    }
                    else
                        return CreateNewAddress(address, kontr_id, addressType) != null ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Inserts one address row and returns it with its new id, or returns null on failure. The
        /// AddressDB copy supplies the parameters by property name, which is why the placeholders
        /// are AddressTypeStr and Contractor_Id rather than the column names.
        /// </summary>
        public AddressDB CreateNewAddress(AddressBase address, int kontr_id, AddressType addressType)
        {
            AddressDB addressDB = new AddressDB(address);
            addressDB.Contractor_Id = kontr_id;
            addressDB.AddressType = addressType;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("INSERT INTO address");
            sb.AppendLine("(address_type, kontr_id, address_name, streetname, buildingnumber, flatnumber, city, postcode, countrycode, phonenumber)");
            sb.Append("VALUES(:AddressTypeStr,");
            sb.Append(":Contractor_Id,");
            sb.Append(":Name,");
            sb.Append(":StreetName,");
            sb.Append(":BuildingNumber,");
            sb.Append(":FlatNumber,");
            sb.Append(":City,");
            sb.Append(":PostCode,");
            sb.Append(":CountryCode,");
            sb.Append(":PhoneNumber) RETURNING address_id");

            var sql = sb.ToString();
            using (var conn = SVDBManager.OpenConnection())
            using (var tr = conn.BeginTransaction())
                try
                {
                    // RETURNING address_id makes ExecuteScalar yield the new key. A 0 is treated
                    // as a failure and goes to the catch below like any other error.
                    var result = (int)conn.ExecuteScalar(sql, addressDB);
                    if (result == 0)
                    {
                        throw new Exception("Cannot add adress to database");
                    }
                    tr.Commit();
                    addressDB.Id = result;

                    return addressDB;
                }
                catch (Exception ex)
                {
                    // On any error the insert is undone, the flag tells CreateNewContractor to
                    // remove the contractor, and the error is stored in the static migrator log.
                    // The key pairs the contractor id with the address that failed, and the lock
                    // guards that static collection, which all instances share.
                    tr.Rollback();
                    DeleteLastContractor = true;
                    lock (Contractor_AddressMigrator_Logs.Errors)
                        Contractor_AddressMigrator_Logs.Errors.TryAdd(new ContractorAddressType(kontr_id, addressDB), ex);
                    return null;
                }
        }

        /// <summary>
        /// Updates the kontrahent row and then each address that is not null. Returns the number of
        /// kontrahent rows changed; what happens to the addresses does not change this value.
        /// Properties left null keep their current database values.
        /// </summary>
        public int UpdateContractor(Contractor contractor)
        {
            var sb = new StringBuilder();
            if (contractor.Name != null) sb.AppendLine().Append("nazwa   = :Name,");
            if (contractor.ShortName != null) sb.AppendLine().Append("skrot   = :ShortName,");
            if (contractor.NIP != null)
            {
                // nipx keeps only the digits so NIP searches ignore formatting. For example,
                // "123-456-32-18" stores nipx 1234563218.
                string NIPx = Regex.Replace(contractor.NIP, @"[^\d]", string.Empty);
                sb.AppendLine().Append("nip     = :NIP,");
                sb.AppendLine().Append($"nipx     = '{NIPx}',");
            }
            if (contractor.MainPhoneNumber != null) sb.AppendLine().Append("telefon = :MainPhoneNumber,");
            if (contractor.Email != null) sb.AppendLine().Append("email_1 = :Email,");
            string sql = sb.ToString().TrimEnd(',') + Environment.NewLine;
            if (!String.IsNullOrWhiteSpace(sql))
            {
                sql = sql.Insert(0, "UPDATE kontrahent SET " + Environment.NewLine);
                // The row must match on the id and on both generated numbers. If any of the three
                // differs, nothing is updated, result stays 0 and no address is written.
                sql += @"WHERE
                             kontr_id    = :Id AND
                             nr_cyvedor  = :CyvedorNumber AND
                             fiks        = :FiksNumber";
            }
            int result = 0;
            try
            {
                // Uses GetConnectionPostG rather than OpenConnection, as CreateNewContractor does.
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    if (!String.IsNullOrWhiteSpace(sql))
                    {
                        result = conn.Execute(sql, contractor);
                    }
                    else if (contractor.CommonAddress != null || contractor.DeliveryAddress != null || contractor.InvoiceAddress != null)
                    {
                        // When only addresses were given there is no kontrahent SQL to run, so
                        // result is set to 1 to let the address step proceed. When there is
                        // nothing at all to change, result stays 0.
                        result = 1;
                    }
                }
                // A zero row count means Id, CyvedorNumber and FiksNumber did not all match one
                // contractor, so no address is touched.
                if (result > 0) //no errors while updating data
                {
                    //1. Common Address
                    if (contractor.CommonAddress != null)
                    {
                        // Each address is written twice: first into the copy columns of
                        // kontrahent, then into the address table. addressExisted is the
                        // kontrahent row count. A 0 creates an address row, a 1 updates or creates
                        // it through UpdateContractorAddress, and int.MinValue (no non-null field)
                        // skips both.
                        int addressExisted = UpdateContractorCommonAddress(contractor.Id, contractor.CommonAddress);
                        if (addressExisted == 0)
                        {
                            //create new address
                            CreateNewAddress(contractor.CommonAddress, contractor.Id, AddressType.COMMON);
                        }
                        else if (addressExisted == 1)
                        {
                            UpdateContractorAddress(contractor.CommonAddress, contractor.Id, AddressType.COMMON);
                        }
                    }
                    //2. Delivery Address
                    if (contractor.DeliveryAddress != null)
                    {
                        // The delivery address follows the same two steps, with the kontrahent
                        // write going to the d_ columns.
                        int addressExisted = UpdateContractorDeliveryAddress(contractor.Id, contractor.DeliveryAddress);
                        if (addressExisted == 0)
                        {
                            //create new address
                            CreateNewAddress(contractor.DeliveryAddress, contractor.Id, AddressType.DELIVERY);
                        }
                        else if (addressExisted == 1)
                        {
                            UpdateContractorAddress(contractor.DeliveryAddress, contractor.Id, AddressType.DELIVERY);
                        }
                    }
                    //3. Invoice Address
                    if (contractor.InvoiceAddress != null)
                    {
                        // The invoice address follows the same two steps, with the kontrahent
                        // write going to the f_ columns.
                        int addressExisted = UpdateContractorInvoiceAddress(contractor.Id, contractor.InvoiceAddress);
                        if (addressExisted == 0)
                        {
                            //create new address
                            CreateNewAddress(contractor.InvoiceAddress, contractor.Id, AddressType.INVOICE);
                        }
                        else if (addressExisted == 1)
                        {
                            UpdateContractorAddress(contractor.InvoiceAddress, contractor.Id, AddressType.INVOICE);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Copies the non-null address fields into the plain address columns of kontrahent.
        /// Building and flat numbers have no column here and are not written. Returns the row
        /// count, or int.MinValue when no field is set, so the caller can tell "nothing to write"
        /// apart from "no row matched".
        /// </summary>
        protected int UpdateContractorCommonAddress(int kontr_id, AddressBase address)
        {
            StringBuilder sb = new StringBuilder();
            if (address.Name != null) sb.AppendLine().Append("nazwa          = :Name,");
            if (address.StreetName != null) sb.AppendLine().Append("ulica_nr       = :StreetName,");
            if (address.City != null) sb.AppendLine().Append("miejscowosc    = :City,");
            if (address.PostCode != null) sb.AppendLine().Append("kod            = :PostCode,");
            if (address.CountryCode != null) sb.AppendLine().Append("panstwo        = :CountryCode,");
            if (address.PhoneNumber != null) sb.AppendLine().Append("telefon        = :PhoneNumber,");
            string sql = sb.ToString().TrimEnd(',') + Environment.NewLine;
            if (!String.IsNullOrWhiteSpace(sql))
            {
                // No space is added after SET here; the line break from the first AppendLine keeps
                // the keywords apart.
                sql = sql.Insert(0, "UPDATE kontrahent SET");
                sql += $"WHERE kontr_id = {kontr_id}";
            }
            try
            {
                if (String.IsNullOrWhiteSpace(sql)) return int.MinValue;

                using (var conn = SVDBManager.OpenConnection())
                {
                    var result = conn.Execute(sql, address);
                    return result;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        /// Writes to the d_ columns, but the phone number goes to the telefon column that the
        /// common and invoice addresses also use, so it replaces whatever phone number was stored
        /// there.
        /// </summary>
        protected int UpdateContractorDeliveryAddress(int kontr_id, AddressBase address)
        {
            StringBuilder sb = new StringBuilder();
            if (address.Name != null) sb.AppendLine().Append("d_nazwa       = :Name,");
            if (address.StreetName != null) sb.AppendLine().Append("d_ulica_nr    = :StreetName,");
            if (address.City != null) sb.AppendLine().Append("d_miejscowosc = :City,");
            if (address.PostCode != null) sb.AppendLine().Append("d_kod         = :PostCode,");
            if (address.CountryCode != null) sb.AppendLine().Append("d_panstwo     = :CountryCode,");
            if (address.PhoneNumber != null) sb.AppendLine().Append("telefon       = :PhoneNumber,");
            string sql = sb.ToString().TrimEnd(',') + Environment.NewLine;
            if (!String.IsNullOrWhiteSpace(sql))
            {
                sql = sql.Insert(0, "UPDATE kontrahent SET");
                sql += $"WHERE kontr_id = {kontr_id}";
            }
            try
            {
                if (String.IsNullOrWhiteSpace(sql)) return int.MinValue;

                using (var conn = SVDBManager.OpenConnection())
                {
                    var result = conn.Execute(sql, address);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Writes to the f_ columns and returns int.MinValue when no field is set, as the common
        /// and delivery variants do. The phone number again goes to the shared telefon column.
        /// </summary>
        protected int UpdateContractorInvoiceAddress(int kontr_id, AddressBase address)
        {
            StringBuilder sb = new StringBuilder();
            if (address.Name != null) sb.AppendLine().Append("f_nazwa       = :Name,");
            if (address.StreetName != null) sb.AppendLine().Append("f_ulica_nr    = :StreetName,");
            if (address.City != null) sb.AppendLine().Append("f_miejscowosc = :City,");
            if (address.PostCode != null) sb.AppendLine().Append("f_kod         = :PostCode,");
            if (address.CountryCode != null) sb.AppendLine().Append("f_panstwo     = :CountryCode,");
            if (address.PhoneNumber != null) sb.AppendLine().Append("telefon       = :PhoneNumber,");
            string sql = sb.ToString().TrimEnd(',') + Environment.NewLine;
            if (!String.IsNullOrWhiteSpace(sql))
            {
                sql = sql.Insert(0, "UPDATE kontrahent SET" + Environment.NewLine);
                sql += $"WHERE kontr_id = {kontr_id}";
            }
            try
            {
                if (String.IsNullOrWhiteSpace(sql)) return int.MinValue;

                using (var conn = SVDBManager.OpenConnection())
                {
                    var result = conn.Execute(sql, address);
                    return result;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Uses LIKE, so % and _ in the name act as wildcards. A name without them is an exact,
        /// case-sensitive match.
        /// </summary>
        public bool ContractorShortNameExists(string shortName)
        {
            string sql = "SELECT EXISTS(SELECT 1 FROM kontrahent WHERE skrot LIKE :shortName FETCH FIRST ROW ONLY)";

            using (var conn = SVDBManager.OpenConnection())
            {
                return conn.QuerySingleOrDefault<bool>(sql, new { shortName });
            }
        }

        /// <summary>
        /// True only when one row matches all three values, the same condition UpdateContractor
        /// puts in its WHERE clause.
        /// </summary>
        public bool CheckContractorExists(int id, string fiksNumber, string cyvedorNumber)
        {
            string sql = "SELECT EXISTS(SELECT 1 FROM kontrahent WHERE kontr_id = :id AND fiks = :fiksNumber AND nr_cyvedor = :cyvedorNumber)";

            using (var conn = MotoDB.SVDBManager.OpenConnection())
            {
                return conn.QuerySingleOrDefault<bool>(sql, new { id, fiksNumber, cyvedorNumber });
            }
        }

        /// <summary>
        /// Looks at one contractor that holds the short name and returns true if there is none or
        /// if it is kontr_id itself. No row maps to 0 through QuerySingleOrDefault&lt;int&gt;. For
        /// example, if the name belongs to 42, kontr_id 42 gives true and 17 gives false. With no
        /// ORDER BY, the database decides which row is picked when several share the name.
        /// </summary>
        public bool CheckContractorShortNameCanBeUpdated(string shortName, int kontr_id)
        {
            string sql = "SELECT kontr_id FROM kontrahent WHERE skrot LIKE :shortName Fetch FIRST ROW ONLY";
            int result;
            using (var conn = SVDBManager.OpenConnection())
            {
                result = conn.QuerySingleOrDefault<int>(sql, new { shortName });
            }

            return result <= 0 || kontr_id == result;
        }

        /// <summary>
        /// Compares digits only, like the other NIP lookups, so "123 456 32 18" and "123-456-32-18"
        /// both become 1234563218. A NIP with no digits becomes an empty pattern, which matches
        /// only rows whose nipx is empty.
        /// </summary>
        public bool ContractorNipExists(string NIP)
        {
            string nipx = Regex.Replace(NIP, @"[^\d]", string.Empty);
            string sql = "SELECT EXISTS (SELECT 1 FROM kontrahent WHERE nipx LIKE :nip FETCH FIRST ROW ONLY)";

            using (var conn = SVDBManager.OpenConnection())
            {
                return conn.ExecuteScalar<bool>(sql, new { nip = nipx });
            }
        }

        protected string CreateNewCyveDor()
        {
            bool created = true;
            using (var conn = SVDBManager.OpenConnection())
            {
                int randomNr = int.MaxValue;
                while (created)
                {
                    randomNr = new Random().Next(0, 100000);
                    created = conn.QuerySingleOrDefault<bool>("SELECT 1 FROM kontrahent WHERE nr_cyvedor LIKE :rndMoto", new { rndMoto = "I" + $"{randomNr}".PadLeft(6, '0') });
                }
                return "I" + $"{randomNr}".PadLeft(6, '0');
            }

        }

        /// <summary>
        /// Takes the next value of a database sequence, so each call gets a new number, and the
        /// value stays used even if the contractor insert is rolled back. PadLeft only widens: 7
        /// gives I0007 and 12345 gives I12345.
        /// </summary>
        protected string CreateNewFiks()
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                int nr = conn.QuerySingle<int>("SELECT NEXTVAL('ecommerce_contractor_fiks')");
                return "I" + $"{nr}".PadLeft(4, '0');
            }
        }
        /// <summary>
        /// Case-insensitive LIKE, with the caller supplying the % wildcards. Returns 0 when nothing
        /// matches and the first returned row when several do.
        /// </summary>
        protected int GetPaymentMethodNumber_ByName(string name)
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                return conn.QueryFirstOrDefault<int>("SELECT nr_sposobu_platnosci FROM s_sposob_platnosci WHERE LOWER(nazwa) like LOWER(:name)", new { name });
            }
        }
        /// <summary>
        /// Case-sensitive LIKE on the symbol. Returns 0 when the symbol is not found.
        /// </summary>
        protected int GetCurrencyNumber_BySymbol(string symbol)
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                return conn.QueryFirstOrDefault<int>("SELECT nr_waluty FROM s_waluta WHERE symbol like :symbol", new { symbol });
            }
        }
        /// <summary>
        /// Creates a contractor and its address rows and returns the same object that was passed
        /// in, now carrying the Id, the generated numbers and the stored addresses. Returns null
        /// when an address insert failed and the contractor was deleted. CommonAddress must not be
        /// null. The kontrahent insert is committed before any address is written, and each address
        /// then goes through its own connection.
        /// </summary>
        public Contractor CreateNewContractor(Contractor contr)
        {
            using (var conn = new SVDBManager().GetConnectionPostG())
            using (var command = conn.CreateCommand())
            using (var tr = conn.BeginTransaction())
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("INSERT INTO kontrahent");
                // There are thirty-one columns but twenty-nine parameters: the two literal 'T'
                // values at the end fill uwagi_na_fakturze and uwagi_na_wz. TrimEnd removes the
                // comma after the last value before the closing parenthesis is added.
                sb.AppendLine("(nazwa, skrot, miejscowosc, kod, ulica_nr, panstwo, telefon, email_1, nip, nipx, fiks, nr_cyvedor, f_nazwa, f_miejscowosc, f_kod, f_ulica_nr, f_panstwo, d_nazwa, d_miejscowosc, d_kod, d_ulica_nr, d_panstwo, dokument_sprzedazy, nr_sposobu_platnosci, nr_waluty, nr_profilu_rabat, aktywny, filia_glowna, filia_id, uwagi_na_fakturze, uwagi_na_wz)");
                sb.Append("VALUES(");
                sb.Append(" :Name,");
                sb.Append(" :ShortName,");
                sb.Append(" :CommonAddressCity,");
                sb.Append(" :CommonAddressPostCode,");
                sb.Append(" :CommonAddressStreetName,");
                sb.Append(" :CommonAddressCountry,");
                sb.Append(" :MainPhoneNumber,");
                sb.Append(" :Email,");
                sb.Append(" :NIP,");
                sb.Append(" :NIPx,");
                sb.Append(" :FiksNumber,");
                sb.Append(" :CyvedorNumber,");
                sb.Append(" :InvoiceAddressName,");
                sb.Append(" :InvoiceAddressCity,");
                sb.Append(" :InvoiceAddressPostCode,");
                sb.Append(" :InvoiceAddressStreetName,");
                sb.Append(" :InvoiceAddressCountry,");
                sb.Append(" :DeliveryAddressName,");
                sb.Append(" :DeliveryAddressCity,");
                sb.Append(" :DeliveryAddressPostCode,");
                sb.Append(" :DeliveryAddressStreetName,");
                sb.Append(" :DeliveryAddressCountry,");
                sb.Append(" :dokument_sprzedazy,");
                sb.Append(" :nr_sposobu_platnosci,");
                sb.Append(" :nr_waluty,");
                sb.Append(" :nr_profilu_rabat,");
                sb.Append(" :aktywny,");
                sb.Append(" :filia_glowna,");
                sb.Append(" :filia_id,");
                sb.Append(" 'T',");
                sb.Append(" 'T',");

                command.CommandText = (sb.ToString().TrimEnd(',') + ") RETURNING kontr_id");

                command.Parameters.AddWithValue("Name", contr.Name);
                command.Parameters.AddWithValue("ShortName", contr.ShortName);
                command.Parameters.AddWithValue("CommonAddressCity", contr.CommonAddress.City);
                command.Parameters.AddWithValue("CommonAddressPostCode", contr.CommonAddress.PostCode);
                // The street column holds street, building and flat in one string. For example,
                // Main, 5 and 2 give "Main 5 / 2", and with an empty flat it is "Main 5". Only a
                // flat number that is exactly the empty string takes the short form.
                if (contr.CommonAddress.FlatNumber != string.Empty)
                    command.Parameters.AddWithValue("CommonAddressStreetName", contr.CommonAddress.StreetName + ' ' + contr.CommonAddress.BuildingNumber + " / " + contr.CommonAddress.FlatNumber);
                else
                    command.Parameters.AddWithValue("CommonAddressStreetName", contr.CommonAddress.StreetName + ' ' + contr.CommonAddress.BuildingNumber);
                command.Parameters.AddWithValue("CommonAddressCountry", contr.CommonAddress.Country);
                command.Parameters.AddWithValue("MainPhoneNumber", contr.MainPhoneNumber);
                command.Parameters.AddWithValue("Email", contr.Email);
                // A null NIP is stored as empty strings in both nip and nipx, so the NIP columns
                // never receive null from this insert.
                string nipx = string.Empty;
                if (contr.NIP != null)
                {
                    nipx = Regex.Replace(contr.NIP, @"[^\d]", string.Empty);
                    command.Parameters.AddWithValue("NIP", contr.NIP);
                    command.Parameters.AddWithValue("NIPx", nipx);
                }
                else
                {
                    command.Parameters.AddWithValue("NIP", string.Empty);
                    command.Parameters.AddWithValue("NIPx", string.Empty);
                }
                //create new fiks
                contr.FiksNumber = CreateNewFiks();

                //create new moto-net
                contr.CyvedorNumber = CreateNewCyveDor();

                // Both numbers are generated before the insert, on separate connections, and are
                // written into contr, so they stay on the object even if the insert fails.
                command.Parameters.AddWithValue("FiksNumber", contr.FiksNumber);
                command.Parameters.AddWithValue("CyvedorNumber", contr.CyvedorNumber);
                // Missing invoice or delivery fields are written as empty strings rather than
                // null.
                command.Parameters.AddWithValue("InvoiceAddressName", contr.InvoiceAddress?.Name ?? "");
                command.Parameters.AddWithValue("InvoiceAddressCity", contr.InvoiceAddress?.City ?? "");
                command.Parameters.AddWithValue("InvoiceAddressPostCode", contr.InvoiceAddress?.PostCode ?? "");
                // When a flat number is present, the invoice street string ends with an extra
                // space, unlike the common and delivery forms.
                if (contr.InvoiceAddress?.FlatNumber != string.Empty)
                    command.Parameters.AddWithValue("InvoiceAddressStreetName", contr.InvoiceAddress?.StreetName + ' '
                                                                                                   + contr.InvoiceAddress?.BuildingNumber + " / "
                                                                                                   + contr.InvoiceAddress?.FlatNumber + " ");
                else
                    command.Parameters.AddWithValue("InvoiceAddressStreetName", contr.InvoiceAddress?.StreetName + ' '
                                                                                                   + contr.InvoiceAddress?.BuildingNumber);
                command.Parameters.AddWithValue("InvoiceAddressCountry", contr.InvoiceAddress?.Country ?? "");
                command.Parameters.AddWithValue("DeliveryAddressName", contr.DeliveryAddress?.Name ?? "");
                command.Parameters.AddWithValue("DeliveryAddressCity", contr.DeliveryAddress?.City ?? "");
                command.Parameters.AddWithValue("DeliveryAddressPostCode", contr.DeliveryAddress?.PostCode ?? "");
                if (contr.DeliveryAddress?.FlatNumber != string.Empty)
                    command.Parameters.AddWithValue("DeliveryAddressStreetName", contr.DeliveryAddress?.StreetName + ' '
                                                                                                    + contr.DeliveryAddress?.BuildingNumber + " / "
                                                                                                    + contr.DeliveryAddress?.FlatNumber);
                else
                    command.Parameters.AddWithValue("DeliveryAddressStreetName", contr.DeliveryAddress?.StreetName + ' '
                                                                                                   + contr.DeliveryAddress?.BuildingNumber);

                command.Parameters.AddWithValue("DeliveryAddressCountry", contr.DeliveryAddress?.Country ?? "");
                command.Parameters.AddWithValue("dokument_sprzedazy", contr.Document);
                // Defaults for every new contractor: the first payment method whose name contains
                // przelew, the PLN currency, the discount profile from the settings table and the
                // branch from ZaladujFiliaIdDlaNowegoKontrahenta. Each lookup opens its own
                // connection while this command's transaction is already open.
                command.Parameters.AddWithValue("nr_sposobu_platnosci", GetPaymentMethodNumber_ByName("%przelew%"));
                command.Parameters.AddWithValue("nr_waluty", GetCurrencyNumber_BySymbol("PLN")); //default currency PLN
                command.Parameters.AddWithValue("nr_profilu_rabat", GetDefaultDiscountProfileNumber());

                // New contractors are stored as active and as the main branch.
                command.Parameters.AddWithValue("aktywny", 'T');
                command.Parameters.AddWithValue("filia_glowna", 'T');
                command.Parameters.AddWithValue("filia_id", ZaladujFiliaIdDlaNowegoKontrahenta());


                try
                {
                    command.Transaction = tr;
                    // RETURNING kontr_id makes ExecuteScalar yield the new key, and a 0 is handled
                    // like a failed insert.
                    contr.Id = (int)command.ExecuteScalar();
                    if (contr.Id == 0)
                    {
                        throw new Exception("Cannot create contractor");
                    }
                    tr.Commit();
                    DeleteLastContractor = false;

                    // NewAddedContractor is the same instance as contr, so the caller's object is
                    // changed as well.
                    Contractor NewAddedContractor = new Contractor();
                    NewAddedContractor = contr;
                    // The common address is always inserted, while the invoice and delivery
                    // addresses are inserted only when present. The flag is checked after each
                    // insert, and the first failure deletes the contractor and returns null, so
                    // later address types are not attempted.
                    NewAddedContractor.CommonAddress = new AddressBase(CreateNewAddress(contr.CommonAddress, contr.Id, AddressType.COMMON));
                    if (DeleteLastContractor)
                    {
                        DeleteContractor(contr.Id);
                        return null;
                    }
                    if (contr.InvoiceAddress != null)
                        NewAddedContractor.InvoiceAddress = new AddressBase(CreateNewAddress(contr.InvoiceAddress, contr.Id, AddressType.INVOICE));
                    if (DeleteLastContractor)
                    {
                        DeleteContractor(contr.Id);
                        return null;
                    }

                    if (contr.DeliveryAddress != null)
                        NewAddedContractor.DeliveryAddress = new AddressBase(CreateNewAddress(contr.DeliveryAddress, contr.Id, AddressType.DELIVERY));
                    if (DeleteLastContractor)
                    {
                        DeleteContractor(contr.Id);
                        return null;
                    }
                    return NewAddedContractor;

                }
                catch (Exception ex)
                {
                    // Errors from the insert or from the address steps end up here and are
                    // rethrown to the caller.
                    tr.Rollback();
                    throw ex;
                }

            }
        }

        /// <summary>
        /// Removes only the kontrahent row, over a new connection, after the insert transaction has
        /// already been committed.
        /// </summary>
        private void DeleteContractor(int contr_id)
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                conn.ExecuteScalar("DELETE FROM kontrahent WHERE kontr_id = :contr_id", new { contr_id });
                DeleteLastContractor = false;
            }
        }

        /// <summary>
        /// Reads the setting stored under DiscountProfileName and returns it only if it parses as
        /// an int. A missing setting or a non-numeric value gives null, and that null is bound as
        /// the new contractor's discount profile.
        /// </summary>
        private int? GetDefaultDiscountProfileNumber()
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                try
                {
                    if (Int32.TryParse(conn.ExecuteScalar<string>("SELECT setting_value FROM ecommerce_settings WHERE setting_key LIKE 'DiscountProfileName'"), out int resultt))
                    {
                        return resultt;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            }
        }

        /// <summary>
        /// Prefers the branch stored in ecommerce_settings under filia_id_new_kontr and otherwise
        /// uses the branch with centrala = 'T'. If neither query gives a value, .Value throws
        /// InvalidOperationException before the contractor insert runs.
        /// </summary>
        private int ZaladujFiliaIdDlaNowegoKontrahenta()
        {
            using (var conn = SVDBManager.OpenConnection())
            {
                int? filiaId = conn.ExecuteScalar<int?>($"SELECT setting_value::int from ecommerce_settings WHERE setting_key = 'filia_id_new_kontr'");
                if (!filiaId.HasValue)
                {
                    filiaId = conn.ExecuteScalar<int?>($"SELECT filia_id from s_filia where centrala='T'");
                }    
                return filiaId.Value;
            }
        }

        /// <summary>
        /// Returns the branch id of the technical contractor, or null when no technical contractor
        /// id is found or its row has no filia_id. Failures are logged with a message that names
        /// the mode, then rethrown.
        /// </summary>
        private int? GetTechnicalContractorFiliaID()
        {
            int? result = null;
            try
            {
                int? id = null;
                // In BaseLinker mode, the technical contractor comes from the JSON settings. In
                // API mode it comes from the Ustawienia table. Any other mode leaves the id
                // null, so null is returned.
                if (Mode == ContractorECommerceDBCommandsMode.BaseLinker)
                {
                    // Reloads the BaseLinker settings into the static ConfigCommon fields on every
                    // call, before ContractorId is read.
                    GetBaseLinkerSeettings();
                    id = GALBEVIA.Integrations.BaseLinker.Common.Config.ConfigCommon.ContractorId;
                }
                else if (Mode == ContractorECommerceDBCommandsMode.API)
                {
                    using (var conn = SVDBManager.OpenConnection())
                        id = conn.ExecuteScalar<int?>($"SELECT kontr_id_tech from Ustawienia");
                }

                if (!id.HasValue)
                {
                    result = null;
                }
                else
                {
                    using (var conn = SVDBManager.OpenConnection())
                        result = conn.ExecuteScalar<int?>($"SELECT filia_id from kontrahent WHERE kontr_id = :id", new { id });
                }
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad($"GetTechnicalContractorFiliaID", $"Nie zwrócono wartości parametru filia_id kontrahenta technicznego {(Mode == ContractorECommerceDBCommandsMode.API ? $"API" : $"BaseLinker-a")}, upewnij się że kontrahent istnieje", ex);
                throw ex;
            }

            return result;
        }
        /// <summary>
        /// Fills the public static fields of ConfigCommon from the JSON stored under
        /// BaseLinkerConfigJson. Each field is matched to a JSON token of the same name. Constants
        /// are skipped because they cannot be set, and fields without a token keep their current
        /// values. Loaded is set only after every field has been handled, and any failure is logged
        /// and rethrown.
        /// </summary>
        private void GetBaseLinkerSeettings()
        {
            try
            {
                string jsonText = null;
                using (var conn = SVDBManager.OpenConnection())
                {
                    jsonText = conn.ExecuteScalar<string>("SELECT setting_value FROM ecommerce_settings WHERE setting_key = 'BaseLinkerConfigJson'");
                }
                JObject config = JsonConvert.DeserializeObject<JObject>(jsonText);
                foreach (FieldInfo field in typeof(ConfigCommon).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.IsLiteral)
                    {
                        continue;
                    }
                    // SelectToken reads the field name as a JSON path, so a top-level property
                    // with the same name is found.
                    var value = config.SelectToken(field.Name);
                    if (value != null)
                    {
                        field.SetValue(null, value.ToObject(field.FieldType));
                    }
                }
                ConfigCommon.Loaded = true;
            }
            catch (Exception ex)
            {
                new SVLog().ZapiszBlad($"ContractorECommerceDBCommands.GetBaseLinkerSeettings", $"Problem z ustawieniami BaseLinker-a - sprawdź ich poprawnośc i spróbuj ponownie ", ex);
                throw ex;
            }
        }
        

        /// <summary>
        /// Finds contractor ids by NIP digits and throws ArgumentException when the NIP has no
        /// digits. The first query filters only by activity, with null counting as true. If it
        /// finds at most one id and no main-branch filter was asked for, that result is returned.
        /// Otherwise the query runs again with a filia_glowna condition, null again counting as
        /// true. For example, if three active rows share a NIP and one is the main branch, the
        /// second query returns that one id.
        /// </summary>
        public int[] GetContractorIdsByNip(string NIP, bool? contractorMainUnit = null, bool? active = null)
        {
            string nipx = Regex.Replace(NIP, @"[^\d]", string.Empty);
            if (string.IsNullOrEmpty(nipx))
            {
                throw new ArgumentException("Nie mozna przeprowadzić wyszukiwania kontrahenta bez podania NIPu", nameof(NIP));
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"SELECT kontr_id FROM kontrahent k ");
            // The placeholder comes from nameof(NIP).ToLower(), which gives :nip and matches the
            // nip property of the parameter object below.
            sb.AppendLine($"WHERE k.nipx LIKE :{nameof(NIP).ToLower()} ");
            sb.AppendLine($"AND k.aktywny = {GetConditionBool(active, nullAs: true)} ");

            int[] result;
            using (var conn = SVDBManager.OpenConnection())
            {
                result = conn.Query<int>(sb.ToString(), new { nip = nipx }).ToArray();
            }

            if ((result == null || result.Length <= 1) && contractorMainUnit == null)
            {
                return result;
            }
            // The StringBuilder still holds the first query, so this line only adds one more
            // condition to it.
            sb.AppendLine($"AND filia_glowna = {GetConditionBool(contractorMainUnit, nullAs: true)} ");

            using (var conn = SVDBManager.OpenConnection())
            {
                result = conn.Query<int>(sb.ToString(), new { nip = nipx }).ToArray();
            }

            return result;
        }
        /// <summary>
        /// Runs the same two-step search as GetContractorIdsByNip, by short name with LIKE. There
        /// is no empty check, so an empty name matches only rows whose skrot is empty.
        /// </summary>
        public int[] GetContractorIdsByShortName(string shortName, bool? contractorMainUnit = null, bool? active = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"SELECT kontr_id FROM kontrahent k ");
            sb.AppendLine($"WHERE k.skrot LIKE :{nameof(shortName).ToLower()} ");
            sb.AppendLine($"AND k.aktywny = {GetConditionBool(active, nullAs: true)} ");

            int[] result;
            using (var conn = SVDBManager.OpenConnection())
            {
                result = conn.Query<int>(sb.ToString(), new { shortName }).ToArray();
            }

            if ((result == null || result.Length <= 1) && contractorMainUnit == null)
            {
                return result;
            }

            sb.AppendLine($"AND filia_glowna = {GetConditionBool(contractorMainUnit, nullAs: true)} ");

            using (var conn = SVDBManager.OpenConnection())
            {
                result = conn.Query<int>(sb.ToString(), new { shortName }).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Turns an optional flag into a quoted SQL char literal through ToChar, using nullAs when
        /// no value is given. The result is placed straight into the query text.
        /// </summary>
        private string GetConditionBool(bool? variable, bool nullAs = true)
        {
            return $"'{(variable.HasValue ? variable.Value.ToChar() : nullAs.ToChar())}'";
        }

        /// <summary>
        /// Returns null for a null contractor or one without an id. QuerySingle throws when no row
        /// exists, so the id must belong to a stored contractor. The ContractorExtendedInfo
        /// constructor merges the extra columns with the given contractor.
        /// </summary>
        public ContractorExtendedInfo GetContractorExtendedInfo(Contractor contractor)
        {
            if (contractor == null || contractor.Id == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ");
            sb.AppendLine("    k.nr_waluty AS CurrencyNumber ,");
            sb.AppendLine("    k.filia_id AS BranchId ,");
            sb.AppendLine("    k.uwagi AS Comments ,");
            sb.AppendLine("    k.uwagi_na_wz AS CommentsWZ ,");
            sb.AppendLine("    k.aktywny AS IsActiveChar ,");
            sb.AppendLine("    k.filia_glowna AS IsMainBranchChar");
            sb.AppendLine("FROM kontrahent k ");
            sb.AppendLine("WHERE k.kontr_id = :id ");
            ContractorExtendedInfo data;
            using (var conn = SVDBManager.OpenConnection())
            {
                data = conn.QuerySingle<ContractorExtendedInfo>(sb.ToString(), new
                {
                    id = contractor.Id
                });
            }

            return new ContractorExtendedInfo(data, contractor);
        }

        /// <summary>
        /// Gives null when CreateNewContractor returns null after an address failure, because
        /// GetContractorExtendedInfo returns null for a null contractor.
        /// </summary>
        public ContractorExtendedInfo CreateNewContractorExtended(Contractor contractor)
        {

            Contractor n_contractor = CreateNewContractor(contractor);
            ContractorExtendedInfo data = GetContractorExtendedInfo(n_contractor);
            return data;
        }

        /// <summary>
        /// Reads the lock-related columns of one contractor, with the column names aliased to
        /// ContractorLockInfo properties. QuerySingle throws if the id does not exist.
        /// </summary>
        public ContractorLockInfo GetContractorLockInfo(int contractorId)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ");
            sb.AppendLine("    k.kontr_id AS ContractorId ,");
            sb.AppendLine("    k.nipx AS NIP ,");
            sb.AppendLine("    k.wz_do_blokady AS IncludeWZChar ,");
            sb.AppendLine("    k.rodzaj_blokady AS LockKind ,");
            sb.AppendLine("    k.rodzaj_odblokowania AS UnLockKind ,");
            sb.AppendLine("    k.data_odblokowania AS UnLockDateTime ,");
            sb.AppendLine("    k.max_przeterminowanie_faktury AS MaxInvoiceExpireDays ,");
            sb.AppendLine("    k.max_przeterminowanie_wz AS MaxWZExpireDays ,");
            sb.AppendLine("    k.max_kwota_niesplacona AS MaxDebtAmount ,");
            sb.AppendLine("    k.blokada_nip AS NipLockChar ");
            sb.AppendLine("FROM kontrahent k ");
            sb.AppendLine("WHERE ");
            sb.AppendLine("    kontr_id = :contractorId");
            using (var conn = SVDBManager.OpenConnection())
            {
                return conn.QuerySingle<ContractorLockInfo>(sb.ToString(), new { contractorId });
            }
        }

        /// <summary>
        /// Collects contractor ids from both document tables, merges them without duplicates and
        /// loads each contractor. For example, if MAG gives 5 and 7 and SP gives 7 and 9,
        /// contractors 5, 7 and 9 are loaded. Returns null for no numbers or when no contractor is
        /// found.
        /// </summary>
        public Contractor[] GetContractorsByDocumentNumbers(string[] documentsNumbers)
        {
            if (documentsNumbers == null || documentsNumbers.Length == 0)
            {
                return null;
            }

            List<int> kntr_magIDs = GetContractorsIdsFromDocument(documentsNumbers, DocumentTableName.DocumentMAG);
            List<int> kntr_spIDs = GetContractorsIdsFromDocument(documentsNumbers, DocumentTableName.DocumentSP);
            int[] kntrIDs = kntr_magIDs.Union(kntr_spIDs).ToArray();

            return GetContractors(kntrIDs);
        }

        /// <summary>
        /// The table name comes from the enum's EnumStringValue and goes into the SQL text, and the
        /// number array is bound to IN :docNumbers. Any error gives an empty list, so a failing
        /// table simply adds no ids.
        /// </summary>
        private List<int> GetContractorsIdsFromDocument(string[] documentsNumbers, DocumentTableName tableName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ");
            sb.AppendLine("     kontr_id ");
            sb.AppendLine("FROM " + $"{tableName.GetString()} ");
            sb.AppendLine("WHERE numer IN :docNumbers");
            try
            {
                using (var conn = SVDBManager.OpenConnection())
                {
                    List<int> kntrIDs = conn.Query<int>(sb.ToString(), new
                    {
                        docNumbers = documentsNumbers
                    }).ToList();

                    return kntrIDs;
                }
            }
            catch (Exception)
            {
                return new List<int>();
            }
        }

        /// <summary>
        /// Links each document table to its name through EnumStringValue, which GetString reads
        /// when the query is built.
        /// </summary>
        private enum DocumentTableName
        {
            [EnumStringValue("TABELA_NIEZNANA")]
            Unknown = 0,
            [EnumStringValue("dokument_mag")]
            DocumentMAG = 1,
            [EnumStringValue("dokument_sp")]
            DocumentSP = 2,
        }
    }
}
