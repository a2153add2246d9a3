/*
 * Keeps one process-wide cache, held in the static instancja, of the minimum sale margins for each
 * customer and discount group. The first lookup builds the cache. It loads that customer's
 * margins, the global minimum margin into CLOgolne.MarzaMinimalna and, outside extended discount
 * mode, the per-group minimums. Later lookups add each new customer's margins once.
 * ZwrocMarzeDlaKontrahenta tries a customer margin first, then a group minimum, then the global
 * minimum. Odswiez drops the cache, so the next call reloads all of it.
 */
using SelroTro.Ogolne;
using System;
using System.Collections.Generic;
using System.Linq;

using SelroTro.MotoCls;
using SelroTro.MotoDB.GrupyRabatowe.Services;

namespace SelroTro.MotoDB
{
    public class KontrahentMinMarza
    {
        public static KontrahentMinMarza instancja;
        /// <summary>
        /// Maps a discount group number to its minimum margin. It stays null in extended discount
        /// mode, and the lookup then skips the group tier.
        /// </summary>
        public Dictionary<int, decimal> min_marza_grupa;
        /// <summary>
        /// Maps a customer id to that customer's margins by discount group.
        /// </summary>
        private Dictionary<int, KontrGrupaMarza> SlownikKGM = new Dictionary<int, KontrGrupaMarza>();
        /// <summary>
        /// Holds the customer ids already queried, so a customer with no margin rows is not queried
        /// again.
        /// </summary>
        private HashSet<int> ZaladowaniKontrahenci = new HashSet<int>();

        /// <summary>
        /// Holds, for each customer, the discount groups whose customer-specific margin is ignored.
        /// It is filled the first time a margin is looked up for that customer, using the
        /// connection passed to that lookup.
        /// </summary>
        public Dictionary<int, List<int>> SlownikBrakKontroliGrupy = new Dictionary<int,List<int>>();
        private KontrahentMinMarza(int kontr_id)
        {
            this.ZaladowaniKontrahenci.Add(kontr_id);
            SVKontrahent svk = new SVKontrahent();
            foreach (var kgm in svk.ZaladujKontrGrupaMarza(kontr_id))
            {
                KontrGrupaMarza mkgm;
                // Rows are grouped by the KontrId each row carries. If the same customer has a
                // group number twice, the later row's margin overwrites the earlier one.
                if(!this.SlownikKGM.TryGetValue(kgm.KontrId,out mkgm))
                {
                    mkgm = new KontrGrupaMarza();
                    mkgm.KontrId = kgm.KontrId;
                    this.SlownikKGM[kgm.KontrId] = mkgm;
                }
                mkgm.SlownikGrupaMarza[kgm.NrGrupyRabat] = kgm.Marza;
            }

            SVInne svi = new SVInne();
           // This global fallback margin is read only when the cache is built, so a changed
           // setting takes effect only after Odswiez.
           CLOgolne.MarzaMinimalna= PBExtensions.ToDecimal( svi.OdczytajWartoscUstawienia("marza_minimalna"));

           if (!DiscountGroupConfig.isExtendedMode())
           {
               SVCeny cen = new SVCeny();
               this.min_marza_grupa = cen.ZaladujGrupyMinMarza();

           }
            
        }

        private void DoladujKontrahenta(int kontr_id)
        {
            // HashSet.Add returns false for an id that is already loaded, so a repeated lookup
            // runs no query.
            if (!this.ZaladowaniKontrahenci.Add(kontr_id))
            {
                return;
            }
            SVKontrahent svk = new SVKontrahent();
            foreach (var kgm in svk.ZaladujKontrGrupaMarza(kontr_id))
            {
                KontrGrupaMarza mkgm;
                if (!this.SlownikKGM.TryGetValue(kgm.KontrId, out mkgm))
                {
                    mkgm = new KontrGrupaMarza();
                    mkgm.KontrId = kgm.KontrId;
                    this.SlownikKGM[kgm.KontrId] = mkgm;
                }
                mkgm.SlownikGrupaMarza[kgm.NrGrupyRabat] = kgm.Marza;
            }
        }

        public Dictionary<int, decimal> ZwrocMarzeDlaKontrahentaInt(int kontr_id)
        {
            KontrGrupaMarza mkgm = null;
            // Returns null when no margin rows were found. Otherwise it returns the cached
            // dictionary itself, so changes made to it affect later lookups.
            if (this.SlownikKGM.TryGetValue(kontr_id, out mkgm))
            {
                return mkgm.SlownikGrupaMarza;
            }
            return null;
        }
        public static Dictionary<int,decimal> ZwrocWszystkieMarzeDlaKontrahenta(int kontr_id)
        {
            if (KontrahentMinMarza.instancja == null)
            {
                KontrahentMinMarza.instancja = new KontrahentMinMarza(kontr_id);
            }
            else
            {
                KontrahentMinMarza.instancja.DoladujKontrahenta(kontr_id);
            }

            return instancja.ZwrocMarzeDlaKontrahentaInt(kontr_id);
            
        }
        public static void Odswiez()
        {
            // The next lookup rebuilds the cache from scratch and rereads the margins, the group
            // minimums and the global setting.
            KontrahentMinMarza.instancja = null;
        }
        public static decimal ZwrocMarzeDlaKontrahenta(int kontr_id,int nr_grupy_rabatowej,Devart.Data.PostgreSql.PgSqlConnection conn)
        {
            decimal marza = 0.0M;
            // The cache is built with the first caller's customer id; other customers' margins are
            // added to it on their first lookup.
            if (KontrahentMinMarza.instancja == null)
            {
                KontrahentMinMarza.instancja = new KontrahentMinMarza(kontr_id);
            }
            else
            {
                KontrahentMinMarza.instancja.DoladujKontrahenta(kontr_id);
            }

            List<int> brakKontr = null;
            SVCeny sv = new SVCeny();
            if(!instancja.SlownikBrakKontroliGrupy.TryGetValue(kontr_id, out brakKontr))
            {
                brakKontr= new List<int>();
                brakKontr.AddRange (sv.ZaladujGrupyBezKontroliMarzy(kontr_id, conn));
                instancja.SlownikBrakKontroliGrupy[kontr_id]=brakKontr;
            }
            var slg = instancja.ZwrocMarzeDlaKontrahentaInt(kontr_id);
            // The customer margin is used only if the group is not on the exempt list and the
            // margin is above zero. For example, with customer margins {5: 12.5} and group 5 not
            // exempt, the result is 12.5. If group 5 is exempt or its margin is 0, the lookup
            // falls through to the group minimum.
            if(!brakKontr.Contains(nr_grupy_rabatowej) && slg!=null && slg.TryGetValue(nr_grupy_rabatowej, out marza) &&  marza > 0.0M)
            {
                return marza;
                
            }

            // For example, with min_marza_grupa {5: 8} the result is 8. A missing entry, a zero
            // value or a null dictionary falls through to the global minimum.
            if (instancja.min_marza_grupa != null && instancja.min_marza_grupa.TryGetValue(nr_grupy_rabatowej, out marza) && marza > 0.0M)
            {
                return marza;
            }

            return CLOgolne.MarzaMinimalna;
        }

        private class KontrGrupaMarza
        {
            public int KontrId { get; set; }
            public Dictionary<int, decimal> SlownikGrupaMarza=new Dictionary<int, decimal>();
        }
    }
}
