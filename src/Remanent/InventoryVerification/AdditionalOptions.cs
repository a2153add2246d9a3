/*
 * Loads every branch id and short name from s_filia into InventoryVerificationBranch objects over
 * a PostgreSQL connection from SVDBManager.
 */
using Dapper;
using SelroTro.Ogolne.Models.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Remanent.InventoryVerification
{
    public class AdditionalOptions
    {
        public List<InventoryVerificationBranch> GetAllBranches()
        {
            var query = @"SELECT filia_id as BranchId, skrot as BranchName FROM s_filia";
            

            try
            {
                using (var dbConnection = new SVDBManager().GetConnectionPostG())
                {
                    return dbConnection.Query<InventoryVerificationBranch>(query).ToList();
                }   
            }
            catch (Exception e)
            {
                // On any failure the caught exception is handed only to SVLog, and a new exception
                // carrying just a message is thrown, so the original error is not attached to it.
                new SVLog().ZapiszBlad("GetAllBranches", "Pobiera wszystkie filie", e);
                throw new Exception("Nie powiodło się pobieranie filii");
            }
        }
    }
}
