/*
 * Flattens one entry of the migration error dictionary into a plain row holding the contractor id,
 * the address type as text and the exception message.
 */
using Dapper;
using SelroTro.MotoCls.Models.Entities;
using SelroTro.MotoDB.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SelroTro.MotoDB.Kontrahent.MigrationHelpers
{
    public class AddressMigrationLog
    {
        public int kontr_id { get; set; }
        public string addressType { get; set; }
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// The exception and the key's address must be non-null, otherwise this constructor throws
        /// NullReferenceException.
        /// </summary>
        public AddressMigrationLog(KeyValuePair<ContractorAddressType, Exception> kvp)
        {
            this.kontr_id = kvp.Key.kontr_id;
            this.addressType = kvp.Key.address.AddressType.ToString();
            this.ExceptionMessage = kvp.Value.Message;
        }
    }
}
