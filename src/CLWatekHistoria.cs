/*
 * Holds one user's pending history entry for a table and key, and writes it through SVHistoria.
 * Zapisz saves the single change list, and ZapiszGrupe saves the per-key slow_hist dictionary.
 */
using SelroTro;
using SelroTro.MotoDB;
using System.Collections.Generic;

namespace SelroTro.MotoDB {
	public class CLWatekHistoria {
		public int uzyt_id;
		public string tabela; 
		public int klucz;
		public List<string> zmiany = new List<string>(); //zmiany w polach

		//połączone
		public Dictionary<int, List<string>> slow_hist;

		internal void Zapisz() {
			SVHistoria sv = new SVHistoria(); 
			sv.ZapiszWHistoriiWatek(uzyt_id, tabela, klucz, zmiany, null); 
		}

		internal void ZapiszGrupe() {
			SVHistoria sv = new SVHistoria();
			sv.ZapiszGrupeWatek(uzyt_id, tabela, slow_hist);
		}
	}
}
