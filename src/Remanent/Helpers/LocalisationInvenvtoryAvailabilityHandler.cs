/*
 * Decides whether a terminal user may count a location in a partial inventory, and returns either
 * "OK" or a Polish message for the terminal. CheckLocalisationAvability gathers three inputs: the
 * komis flag from s_lokalizacja, a started-by-someone-else flag from the table service and the
 * location's status record. CreateResponseToTerminal then combines them. The constructor creates
 * both services directly, and the komis lookup opens its own database connection for each call.
 */
using Dapper;
using SelroTro.MotoDB.Remanent.Abstract;
using SelroTro.Ogolne.Models.Inventory;
using System;

namespace SelroTro.MotoDB.Remanent.Helpers
{
    class LocalisationInvenvtoryAvailabilityHandler
    {
        private readonly IDataOperations<InventoryLocalisation> _localisationTableService;
        private readonly IPartialInventoryLocalisationStatusHandler _localisationService;

        /// <summary>
        /// The only reply that lets the terminal go ahead; every other reply is a message to
        /// display.
        /// </summary>
        private const string okCommand = "OK";

        public LocalisationInvenvtoryAvailabilityHandler()
        {
            _localisationTableService = new Services.PartialInventoryLocalisationHandler();
            _localisationService = new Services.PartialInventoryLocalisationStatusHandler();
        }

        /// <summary>
        /// All three lookups run every time, before any of them is evaluated.
        /// </summary>
        public string CheckLocalisationAvability(int localisationId, int userId)
        {
            var result = IsCommisionLocalisation(localisationId);
            var ilsStatus = IsAlreadyStarted(localisationId, userId);
            InventoryLocalisationStatus localisationStatus = GetLocalisationStatus(localisationId);
            return CreateResponseToTerminal(localisationStatus, result, ilsStatus, userId);
        }

        private string CreateResponseToTerminal(InventoryLocalisationStatus ilc, bool isCommision, bool isBlocked, int userId)
        {
            // No status row for the location means no count has touched it, so counting is
            // allowed unless the commission or already-started flags say otherwise.
            if (ilc == null)
            {
                if (isCommision)
                {
                    return "Lokalizacja komisowa - nie można przeprowadzić remanentu częściowego.";
                }
                if (isBlocked)
                {
                    return "Lokalizacja w trakcie remanentu częściowego. Jedynie pracownik który rozpoczął remanent może kontynuuować pracę nad nim.";
                }
                return okCommand;
            }
            // A status record takes precedence over the flags. Closed passes only for the user
            // stored on the record, Finalized and Scanned always refuse, and None and Ready always
            // pass even when a flag is set. Only other status values fall back to the flags, with
            // the komis message taking priority.
            switch (ilc.LocalisationStatus())
            {
                case LocalisationStatus.Closed:
                    if (userId == ilc.UserId)
                    {
                        return okCommand;
                    }
                    return "Lokalizacja w trakcie remanentu częściowego. Jedynie pracownik który rozpoczął remanent może kontynuuować pracę nad nim.";


                case LocalisationStatus.Finalized:
                case LocalisationStatus.Scanned:
                    return "Lokalizacja została zeskanowana";

                case LocalisationStatus.None:
                case LocalisationStatus.Ready:
                    return okCommand;

                default:
                    if (isCommision == false && isBlocked == false)
                    {
                        return okCommand;
                    }
                    if (isCommision)
                    {
                        return "Lokalizacja komisowa - nie można przeprowadzić remanentu częściowego.";
                    }
                    return "Lokalizacja w trakcie remanentu częściowego. Jedynie pracownik który rozpoczął remanent może kontynuuować pracę nad nim.";
            }
        }

        private InventoryLocalisationStatus GetLocalisationStatus(int localisationId)
        {
            return _localisationService.GetSingleLocalisationStatus(localisationId);
        }

        private InventoryLocalisationStatus[] GetWarehouseLocalisationsStatuses(int warehouseId)
        {
            return _localisationService.GetWarehouseLocalisationsStatuses(warehouseId);
        }

        /// <summary>
        /// Returns false when the status key is 'A' and its user is the caller, or when the key is
        /// 0. Every other combination counts as started by someone else; &amp;&amp; binds tighter
        /// than ||.
        /// </summary>
        private bool IsAlreadyStarted(int localisationId, int userId)
        {
            var localisation = _localisationTableService.GetStatus(localisationId);
            if (localisation.Key == 'A' && localisation.Value == userId || localisation.Key == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Dapper's QuerySingle throws unless exactly one row comes back. That error, like any
        /// other, is logged and turned into false, so the location is treated as not komis.
        /// </summary>
        private bool IsCommisionLocalisation(int localisationId)
        {
            string queryString = "SELECT komis FROM s_lokalizacja WHERE lokalizacja_id = :localisationId;";
            try
            {
                using (var conn = new SVDBManager().GetConnectionPostG())
                {
                    char result = conn.QuerySingle<char>(queryString, new { localisationId });
                    return result == 'T';
                }
            }
            catch (Exception e)
            {
                new SVLog().ZapiszBlad("IsCommisionLocalisation", "Metoda wpisywania pozycji do tabeli remanent_cz_skan", e);
                return false;
            }
        }
    }
}
