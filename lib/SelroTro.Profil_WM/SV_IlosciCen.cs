using System;
using System.Configuration;
using Devart.Data.PostgreSql;

namespace SelroTro.Profil_WM
{
    /// <summary>
    /// Bases of the "Profil WM" module's purchase-history and complaint-number classes. They work on the module's
    /// own tables (dok, doc_pozycje, tw_zklast, sv_kr_karty) through pg: one connection, opened on first use and kept
    /// for the object's life, from connection string "ProfilWM" (else "MotoDB").
    /// </summary>
    public class SV_IlosciCen
    {
        public abstract class SVProfilWMBaza : IDisposable
        {
            PgSqlConnection _pg;

            protected PgSqlConnection pg
            {
                get
                {
                    if (_pg == null)
                    {
                        var cs = ConfigurationManager.ConnectionStrings["ProfilWM"]?.ConnectionString;
                        if (string.IsNullOrEmpty(cs))
                            _pg = new SelroTro.MotoDB.SVDBManager().GetConnectionPostG();
                        else
                        {
                            _pg = new PgSqlConnection(cs);
                            _pg.Open();
                        }
                    }
                    return _pg;
                }
            }

            public void Dispose() { _pg?.Dispose(); _pg = null; }
        }

        public class SVHistoriaZakupuIlosciCen : SVProfilWMBaza { }

        public class SVHistoriaZakupuIlosciCenDataGrid { }

        public class SVKonfigNumerowReklamacji : SVProfilWMBaza { }

        public class SVKonfigNumerowReklamacjiDataGrid { }
    }
}
