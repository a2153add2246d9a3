/*
 * Builds the item rows needed to record partial-inventory history for a warehouse document. One
 * query joins the document's positions with the locations linked to that document and reads each
 * article's total stock at the location and its default location. Each row becomes a
 * PartialInventoryHistoryDAL tagged with the caller's user id. The column that ties positions to
 * the document depends on the document type, and any failure is logged and yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.Ogolne.Models.Inventory;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    internal class PartialInventoryHistorySource
    {
        public List<PartialInventoryHistoryDAL> GetDataForParialInventoryHistoryWarehouseDocument(int documentId, int userId, Ogolne.Dto.Magazyn.GenerateDocumentType docType)
        {
            var lista = new List<PartialInventoryHistoryDAL>();

            try
            {
                // The filter column is put into the SQL text, while documentId is a bound
                // parameter used twice. The link-table join is not tied to the position, so each
                // position is paired with every location linked to the document: 3 positions and 2
                // linked locations give 6 rows, and with no linked location lokalizacja_id, ilosc
                // and mag_id come back null.
                var sqlQuery =
                                @"SELECT poz.art_id, mag.mag_id, cz.lokalizacja_id, 
                                (SELECT stan_calkowity FROM mag_lokalizacja WHERE lokalizacja_id = cz.lokalizacja_id AND art_id = poz.art_id) AS ilosc, 
                                (SELECT lokalizacja_id FROM mag_lokalizacja WHERE art_id = poz.art_id AND domyslna = 'T') AS default_localisation
                                FROM pozycja poz
                                LEFT JOIN remanent_cz_dokumenty_powiazanie cz ON cz.dokument_id = :documentId
                                LEFT JOIN s_lokalizacja lok ON lok.lokalizacja_id = cz.lokalizacja_id
                                LEFT JOIN magazyn mag ON mag.art_id = poz.art_id AND mag.nr_magazynu = lok.nr_magazynu
                                WHERE poz." + DecideWhichTableUse(docType) + " = :documentId ;";

                using (var conn = new SVDBManager().GetConnectionPostG())
                    lista = conn.Query(sqlQuery, new { documentId })
                        .Select(s => new PartialInventoryHistoryDAL(s.art_id, s.mag_id, userId, s.lokalizacja_id, s.ilosc, s.default_localisation))
                        .ToList();

                return lista;
            }
            catch (Exception e)
            {
                // The list is assigned only after ToList completes, so this path returns the
                // still-empty list, including when DecideWhichTableUse throws for an unknown type.
                new SVLog().ZapiszBlad("GetDataForParialInventoryHistoryWarehouseDocument", "Pobierani danych potrzebnych do historii", e);
            }

            return lista;
        }

        /// <summary>
        /// Zwraca stringa odpowiadającego za tablicę w bazie danych
        /// </summary>
        private string DecideWhichTableUse(Ogolne.Dto.Magazyn.GenerateDocumentType docType)
        {
            string whichTable = string.Empty;

            // WZ documents match positions on dokmag_id and FVP documents on doksp_id; any other
            // type throws, which the caller turns into an empty result.
            switch (docType)
            {
                case Ogolne.Dto.Magazyn.GenerateDocumentType.WZ:
                    whichTable = "dokmag_id";
                    break;
                case Ogolne.Dto.Magazyn.GenerateDocumentType.FVP:
                    whichTable = "doksp_id";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Nie rozpoznano typu dokumentu");
            }

            return whichTable;
        }
    }
}
