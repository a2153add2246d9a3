/*
 * Wraps one row of a document download log: when it was fetched, from which address, and its
 * status. The status is kept as a raw char and exposed as the DownloadStatus enum.
 */
using SelroTro.MotoDB.WSAPI.Repositories;
using System;

namespace SelroTro.MotoDB.WSAPI.Models
{
    public class DownloadStatusLog
    {
        public DateTime Date { get; set; }
        public string IP { get; set; }

        /// <summary>
        /// The log repositories alias status_pob as cStatus in their selects, so Dapper fills this
        /// field. Status only casts it to and from the enum.
        /// </summary>
        public char cStatus;
        public DownloadStatus Status
        {
            get
            {
                return (DownloadStatus)cStatus;
            }
            set
            {
                cStatus = (char)value;
            }
        }

        /// <summary>
        /// Returns a fixed text for INPROGRESS, DONE or NONE; any other status keeps the initial
        /// default text.
        /// </summary>
        public string GetStatusDescription()
        {
            string result = "Brak informacji";
                
            if(Status == DownloadStatus.INPROGRESS)
            {
                result = "W trakcie pobierania";
            }

            if (Status == DownloadStatus.DONE)
            {
                result = "Pobrany";
            }

            if (Status == DownloadStatus.NONE)
            {
                result = "Nie pobrany";
            }

            return result;
        }
    }
}
