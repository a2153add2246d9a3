/*
 * Maps a report column name to the ColumnBase subclass that builds its SQL fragments, and passes
 * the report mode only to the columns that take it. The match is exact and case-sensitive, so
 * these strings must equal the names callers send in their arrays. Each call returns a new object.
 * The stock-kind setting reaches only the Stan_Calkowity column, which in turn calls back into
 * this factory for Stan_PzW. Any name not listed ends in an ArgumentException.
 */
using System;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns
{
    public class ColumnFactory
    {
        /// <summary>
        /// Returns a new column on every call. Each setting is read only by the constructors that
        /// take it; Producent, for example, receives neither.
        /// </summary>
        public static ColumnBase CreateColumn(string columnName, TimeStockReport timeStockReport, StockingType stockingType)
        {
            switch (columnName)
            {
                // These three take no arguments, so their SQL text is the same in every report
                // mode.
                case "Prefiks":
                    return new StockReportPrefixColumn();
                case "Indeks":
                    return new StockReportIndexColumn();
                case "Indeks_2":
                    return new StockReportIndex2Column();

                // Only this case receives stockingType; the created column asks this factory for a
                // Stan_PzW column and builds its own expression from that column's unaliased text.
                case "Stan_Calkowity":
                    return new StockReportStanCalkowityColumn(timeStockReport, stockingType);

                case "Stan_Depozytow":
                    return new StockReportStanDepozytowColumn(timeStockReport);

                case "Stan_Wz":
                    return new StockReportStanWzColumn(timeStockReport);

                case "Towar_Kaucjowany":
                    return new StockReportTowarKaucjonowanyColumn(timeStockReport);

                case "Wartosc_Kaucji":
                    return new StockReportWartoscKaucjiColumn(timeStockReport);

                case "Cena_Zakupu_Netto_Pln":
                    return new StockReportCenaZakupyNettoPlnColumn(timeStockReport);

                case "Cena_Zbytu_Netto":
                    return new StockReportCenaZbytuNettoColumn(timeStockReport);

                case "Waluta_Zbytu":
                    return new StockReportWalutaZbytuColumn(timeStockReport);

                case "Cena_Zbytu_Netto_Pln":
                    return new StockReporCenaZbytuNettoPlnColumn(timeStockReport);

                case "Stawka_Vat":
                    return new StockReportCenaStawkaVatColumn(timeStockReport);

                case "Jednostka_Miary":
                    return new StockReportJednostkaMiaryColumn(timeStockReport);

                case "Grupa_Rabatowa":
                    return new StockReportGrupaRabatowaColumn(timeStockReport);

                case "Id_Grupy_Rabatowej":
                    return new StockReportGrupaRabatowaIdColumn(timeStockReport);

                case "Dostawca_Wiodacy":
                    return new StockReportDostawcaWiodacyColumn(timeStockReport);

                // Producent, Nazwa, Opis, Nr_Oryginalu, Nr_Dostawcy and Nr_Cyvedor are built
                // without the mode, so their text never changes between Current and the other
                // modes.
                case "Producent":
                    return new StockReportProducentColumn();

                case "Lokalizacja":
                    return new StockReportLokalizacjaColumn(timeStockReport);

                case "Nazwa":
                    return new StockReportNazwaColumn();

                case "Opis":
                    return new StockReportOpisColumn();

                case "Nr_Oryginalu":
                    return new StockReportOryginalIdColumn();

                case "Nr_Dostawcy":
                    return new StockReportDostawcaIdColumn();

                case "Nr_Cyvedor":
                    return new StockReportCyvedorIdColumn();

                case "Nr_Hbase":
                    return new StockReportHbaseIdColumn(timeStockReport);

                // Cena_Bazowa, Rotacja, Ilosc_W_Opakowaniu, Ilosc_Sprzedazna and Aktywny likewise
                // take no mode.
                case "Cena_Bazowa":
                    return new StockReportCenaBazowaColumn();

                case "Waluta_Ceny_Bazowej":
                    return new StockReportWalutaCenyBazowejColumn(timeStockReport);

                case "Rotacja":
                    return new StockReportRotacjaColumn();

                case "Stan_Minimalny":
                    return new StockReportStanMinimalnyColumn(timeStockReport);

                case "Stan_Maksymalny":
                    return new StockReportStanMaksymalnyColumn(timeStockReport);

                case "Ilosc_W_Opakowaniu":
                    return new StockReportIloscWOpakowaniuColumn();

                case "Ilosc_Sprzedazna":
                    return new StockReportIloscSprzedaznaColumn();

                case "Data_Zalozenia":
                    return new StockReportDataZalozeniaColumn(timeStockReport);

                case "Data_Pierwszej_Aktualizacji":
                    return new StockReportDataPierwszejAktualizacjiColumn(timeStockReport);

                case "Aktywny":
                    return new StockReportAktywnyColumn();

                // Bank_Zastawu and Taryfa_Celna receive the mode but produce the same text for
                // every value of it.
                case "Bank_Zastawu":
                    return new StockReportBankZastawuColumn(timeStockReport);

                case "Taryfa_Celna":
                    return new StockReportTaryfaCelnaColumn(timeStockReport);

                case "Menedzer_Produktu":
                    return new StockReportMenedzerProduktuColumn(timeStockReport);

                case "Wyprzedaz":
                    return new StockReportWyprzedazColumn(timeStockReport);

                case "Waga":
                    return new StockReportWagaColumn(timeStockReport);

                // The four Kod_ columns throw ArgumentException when the mode is
                // TimeStockReport.BeginningOfDay, so a name list holding any of them can be loaded
                // only for the other modes.
                case "Kod_MP":
                    return new StockReportKodMpColumn(timeStockReport);

                case "Kod_EAN":
                    return new StockReportKodEanColumn(timeStockReport);

                case "Kod_PBR":
                    return new StockReportKodPbrColumn(timeStockReport);

                case "Kod_UPC":
                    return new StockReportKodUpcColumn(timeStockReport);

                case "Zastepnik":
                    return new StockReportZastepnikColumn(timeStockReport);

                // The Stan_Calkowity column also requests this name directly, so the string must
                // stay in step with the one used there.
                case "Stan_PzW":
                    return new StockReportStanPzwColumn(timeStockReport);

                case "Cena_detal_MP_PLN":
                    return new StockReportCenaDetalMpplnColumn(timeStockReport);

                case "Automatyczne_Wzd":
                    return new StockReportAutomatyczneWzdColumn(timeStockReport);
            }

            // Reached only when no case matched, a null name included. The message holds the
            // parameter name, not the value that failed to match.
            throw new ArgumentException("columnName");            
        }
    }
}
