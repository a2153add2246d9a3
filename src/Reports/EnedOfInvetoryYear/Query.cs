/*
 * Runs the end-of-inventory-year query. The constructor picks a query body from the report type.
 * GetData then builds SQL from that body, binds branch and warehouse parameters only when the SQL
 * text contains a colon, and maps the rows to KoniecRokuRemanentowego.
 */
using Dapper;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Contracts;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.ExceptionHandler;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Models;
using SelroTro.MotoDB.Reports.EndOfInvetoryYear.Queries;
using SelroTro.Raporty.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Reports.EnedOfInvetoryYear
{
    class Query : IQuery
    {
        private readonly InputEOIYReportData _data;
        private IQueryBody _action;

        public Query(InputEOIYReportData data)
        {
            _data = data;
            GenerateQueryAction(data);
        }

        public List<KoniecRokuRemanentowego> GetData()
        {
            string sql = _action.Query();
            // The presence of any ':' in the SQL decides whether parameters are bound at all.
            bool pars = sql.IndexOf(':') != -1;

            using (var connection = new SVDBManager().GetConnectionPostG())
            {
                try
                {
                    if (pars)
                    {
                        DynamicParameters parameters = GetParameter();
                        // Parameters built by GetParameter are bound only when the SQL has a
                        // colon. With no colon, the query runs with no parameters.
                        return connection.Query<KoniecRokuRemanentowego>(sql, parameters).ToList();
                    }
                    else
                        return connection.Query<KoniecRokuRemanentowego>(sql).ToList();
                }
                catch (Exception ex)
                {
                    new SVLog().ZapiszBlad("GetData", "Funkcja pobierajaca dane na koniec roku remanentowego", ex);
                    return new List<KoniecRokuRemanentowego>();
                }
            }
        }

        /// <summary>
        /// Each id is added only if it is greater than -1. For example, BranchId -1 and WarehouseId
        /// 3 give a single parameter, warehouseId = 3.
        /// </summary>
        private DynamicParameters GetParameter()
        {
            DynamicParameters parameters = new DynamicParameters();
            if (_data.BranchId > -1)
            {
                parameters.Add("branchId", _data.BranchId);
            }
            if (_data.WarehouseId > -1)
            {
                parameters.Add("warehouseId", _data.WarehouseId);
            }
            return parameters;
        }

        private void GenerateQueryAction(InputEOIYReportData data)
        {
            switch (data.RepType)
            {
                // Any report type other than the two listed cases makes the constructor throw
                // ReportException.
                default:
                    throw new ReportException("Nie rozpoznano typu raportu");
                case ReportType.Ceny_srednie_wazone:
                    _action = new AveragePriceQuery(data);
                    break;
                case ReportType.Ceny_wedlug_pz:
                    _action = new PZPriceQuery(data);
                    break;
            }
        }
    }
}
