using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB.ExportPriceList
{
    /// <summary>
    /// Writes one contractor's offer as CSV into the directory given to the constructor.
    /// </summary>
    public class ExportPriceList : CLExportFile
    {
        private string _path;
        private SVLog _sv;

        public ExportPriceList(string path) : base(path)
        {
            _path = path;
            _sv = new SVLog();
        }

        /// <summary>
        /// Eksportuje cennik oferentowy do pliku CSV z podanymi parametrami - wybór artykułów i kontrahenta
        /// </summary>
        /// <param name="contractorId">ID kontrahenta</param>
        /// <param name="warehouseId">ID magazynu dla eksportu</param>
        /// <param name="onlyOffered">Określa, czy ekport ma zawierać tylko artykuły oferowane (true) czy wszystkie (false)</param>
        /// <param name="nonZero">Określa, czy ekport ma zawierać tylko artykuły posiadające stan magazynowy (true) czy wszystkie (false)</param>
        /// <param name="currency">Walura asortymentów na, której ma zostać wystawiona oferta</param>
        /// <param name="shortExport">Określa, czy ekport ma zawierać kolumnę z pierwszą grupą cenową (true) czy nie (false)</param>
        /// <param name="mpState">Określa, czy ekport ma zawierać kolumnę ze stanem magazynowym w głównym magazynie PBR (true) czy nie (false)</param>
        /// <param name="prefixes">Filter, który decyduje, które asortymenty mają zostać policzony ofertowo, konieczne rozdzielenie prefiksów pionowa kreska "|"</param>
        public void ExportPriceListToFile(int contractorId, int warehouseId, bool onlyOffered, bool nonZero, string currency, bool shortExport, bool mpState, string prefixes)
        {
            try
            {
                string[] prefixesArray;
                // Null prefixes means export of all prefixes from the article register.
                if (prefixes == null)
                {
                    SVArtykul svArtykul = new SVArtykul();
                    prefixesArray = svArtykul.ZwrocPrefiksy(0);
                }
                else
                {
                    // An empty string yields one empty prefix rather than none.
                    prefixesArray = prefixes.Split('|');
                }

                SVKontrahent svKontrahent = new SVKontrahent();
                string contractorName = svKontrahent.ZwrocSkrotKontrahenta(contractorId);

                GenerateAndSavePriceList(contractorId, contractorName, warehouseId, onlyOffered, nonZero, currency, shortExport, mpState, prefixesArray);
            }
            catch (Exception exMessage)
            {
                // Errors are logged and swallowed, so the caller gets no exception and no file.
                _sv.ZapiszBlad("ExportPriceListToFile", "Błąd podczas tworzenia cennika", exMessage);
            }
        }

        /// <summary>
        /// Generuje i zapisuje plik cennika oferentowego
        /// </summary>
        private void GenerateAndSavePriceList(int contractorId, string contractorName, int warehouseId, bool offered, bool nonZero, string currency, bool shortenedExport, bool mpState, string[] prefixesArray)
        {
            List<string> articleList = GenerateArticlePriceList(contractorId, warehouseId, prefixesArray, offered, nonZero, currency, shortenedExport, mpState);

            // No file is written when no prefix returned any rows.
            if (articleList.Count == 0)
            {
                Console.WriteLine("Brak danych ofertowych");
                return;
            }

            Console.WriteLine("Lista artykułów została pobrana");
            GenerateAndSaveFile(contractorName, mpState, articleList);
            Console.WriteLine("Generowanie oferty - koniec: " + DateTime.Now.ToString());
        }

        /// <summary>
        /// Generuje listę artykułów do wyeksportowania
        /// </summary>
        private static List<string> GenerateArticlePriceList(
            int contractorId, int warehouseId, string[] prefixesArray,
            bool offered, bool nonZero, string currency, bool shortenedExport, bool mpState)
        {
            SVGenerowanieOferty svGenerowanieOferty = new SVGenerowanieOferty();
            Console.WriteLine("Pobieranie listy artykułów");
            List<string> articleList = new List<string>();

            // Offers are fetched one prefix at a time and concatenated in prefix order.
            foreach (var prefix in prefixesArray)
            {
                string[] partialArticleList;
                if (shortenedExport)
                {
                    // The shortened export does not pass the warehouse id.
                    partialArticleList = svGenerowanieOferty.DajOferteCenySpecjalneExpSkr(contractorId, currency, new string[] { prefix }, offered, mpState, nonZero);
                }
                else
                {
                    partialArticleList = svGenerowanieOferty.DajOferteCenyExpSkr(contractorId, currency, new string[] { prefix }, offered, warehouseId, mpState, nonZero);
                }


                // A prefix with no offer returns null and is skipped.
                if (partialArticleList != null)
                {
                    articleList.AddRange(partialArticleList);
                }
                Console.WriteLine("Pobrano prefiks: " + prefix);
            }
            return articleList;
        }

        /// <summary>
        /// Generuje i zapisuje dane do pliku CSV
        /// </summary>
        private void GenerateAndSaveFile(string contractorName, bool mpState, List<string> articleList)
        {
            // The contractor short name goes into the file name unchanged; FileMode.Create
            // overwrites an existing file of the same name.
            FileStream fileStream = new FileStream(_path + "/Cennik_" + contractorName + ".csv", FileMode.Create);
            StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.GetEncoding("UTF-8"));
            StringBuilder csv = new StringBuilder();

            Console.WriteLine("Początek generowania pliku csv");

            string header = $"Eksport cennika: {DateTime.Now.Date}";
            string contractorNameHeader = $"Kontrahent: {contractorName}";
            // Leading semicolon gives an empty first column, matching the leading ";" on each row.
            string columnHeader = $";Prefiks;Indeks;Nazwa;Cena netto;Cena detaliczna netto;Kontrahent";

            if (mpState)
            {
                columnHeader += $";Stan MP";
            }

            streamWriter.WriteLine(header);
            streamWriter.WriteLine(contractorNameHeader);
            streamWriter.WriteLine(columnHeader);
            streamWriter.WriteLine();

            foreach (string article in articleList)
            {
                // Each row must have at least five pipe fields, six when mpState is set, or
                // indexing throws.
                string[] arrArticle = article.Split('|');

                // Text fields are quoted; the two price fields at index 3 and 4 are written
                // unquoted.
                csv.Append(";\"");
                csv.Append(FormatCSV(arrArticle[0]));
                csv.Append("\";\"");
                csv.Append(FormatCSV(arrArticle[1]));
                csv.Append("\";\"");
                csv.Append(FormatCSV(arrArticle[2]));
                csv.Append("\";");
                csv.Append(FormatCSV(arrArticle[3]));
                csv.Append(";");
                csv.Append(FormatCSV(arrArticle[4]));
                csv.Append(";\"");
                csv.Append(FormatCSV(contractorName) + "\"");

                if (mpState)
                {
                    csv.Append(";");
                    csv.Append(FormatCSV(arrArticle[5]));
                }
                csv.Append(Environment.NewLine);
            }

            streamWriter.Write(csv.ToString());
            // Streams are closed only on success; an exception while writing leaves the file open.
            streamWriter.Close();
            fileStream.Close();
        }
    }
}
