/*
 * Defines SVMultiparts as a subclass of SVDBManager that adds no behaviour of its own.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Web.Services;
using System.Data.Common;
using Devart.Data.PostgreSql;
using SelroTro.Definicje;

namespace SelroTro.MotoDB
{
    public class SVMultiparts : SVDBManager
    {
        #region Class constructor
        /// <summary>
        /// Performs no setup beyond the base constructor.
        /// </summary>
        public SVMultiparts()
            : base()
        {
        }

        #endregion
    }
}
