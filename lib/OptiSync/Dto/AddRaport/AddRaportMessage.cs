/*
 * Carries one cash-register report with its Zapisy records to OptiSync. It is posted to the
 * AddRaport path, and the request is logged under interface value 4.
 */
using System;
using System.Collections.Generic;
using OptiSync.Enums;

namespace OptiSync.Dto.AddRaport
{
    /// <summary>A cash-register report sent to OptiSync (method AddRaport).</summary>
    public class AddRaportMessage : IOptiSyncEnity
    {
        public int? ZrodlowyId { get; set; }
        public int? DocelowyId { get; set; }
        public string NumerDokumentu { get; set; }
        public string SymbolRejestru { get; set; }
        public DateTime DataOtwarcia { get; set; }
        public DateTime DataZamkniecia { get; set; }
        public IEnumerable<RaportRecord> Zapisy { get; set; }

        public Method GetMethodType() => Method.AddRaport;
        public MPInterface GetMPInterface() => MPInterface.AddRaport;
        /// <summary>
        /// Returns the document number first, else the source id as text.
        /// </summary>
        public string GetIdentificator() => NumerDokumentu ?? ZrodlowyId?.ToString();
    }
}
