/*
 * Splits, trims and reassembles order lines of the form 'article|quantity|field' while one
 * purchase is divided between a branch's stock and its parent branch. CheckStockAvailability fills
 * the on-stock and no-stock dictionaries. For each order, AdjustArticleListBasedOnQty then trims
 * the command to one dictionary's quantities. It records processed positions and shortfalls on the
 * command, so the next call picks up only the remainder. FixResultPosition merges the split
 * responses back by original line index, and SetReqOrder assigns that index as each line's
 * position.
 */
using SelroTro.MotoDB.NadrzednoscFilii.Models;
using SelroTro.MotoDB.Online;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.NadrzednoscFilii.Utilities
{
    public static class CollectionModification
    {

        /// <summary>
        /// Throws ArgumentException if result already holds any key from source.
        /// </summary>
        internal static void AddAllToDictionary(ref SortedDictionary<string, decimal> result, SortedDictionary<string, decimal> source)
        {
            foreach (var item in source)
            {
                result.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Changes both arguments: ppo's order list and processed positions, and the quantities in
        /// the dictionary. The returned command is built only after those changes.
        /// </summary>
        public static PurchaseProductOnlineCommandExtension AdjustArticleListBasedOnQty(
            PurchaseProductOnlineCommandExtension ppo,
            IDictionary<string, decimal> aboveLimitedDate)
        {
            UpdateOrderQuantity(ref ppo, aboveLimitedDate);

            var newOne = new PurchaseProductOnlineCommandExtension(ppo.Fiks, ppo.NrKontrahentaCyvedor, ppo.ListaNrCyvedorIlosc, ppo.OdpowiedzMp, ppo.Zrodlo, ppo.UwagiMco, ppo.OdbiorOsobisty, ppo.UserHost, ppo.ListaNrCyvedorIloscExt, ppo.GetGuid());
            newOne.CopyImportantLists(ppo);
            return newOne;
        }

        private static void UpdateOrderQuantity(
            ref PurchaseProductOnlineCommandExtension ppo,
            IDictionary<string, decimal> aboveLimitedDate)
        {
            List<string> newOrderList = new List<string>();
            // Starts from what earlier calls left: fully processed lines are gone, and partly
            // processed ones carry only their remaining quantity.
            List<ReqOrder> removeAlreadyProcessedOrderPosition = RemoveDecreaseProcessedPosition(ppo.ListaNrCyvedorIloscExt, ppo.ProcessedPositionsWithIndex);

            ppo.ClearLinkedList();
            foreach (ReqOrder lineOrder in removeAlreadyProcessedOrderPosition)
            {
                // An article with no entry yields a default pair with value 0, which the next
                // check skips.
                KeyValuePair<string, decimal> lineLimitedDate = TryToGetValueFromDictionary(ref aboveLimitedDate, lineOrder.OrderLine);

                if (lineLimitedDate.Value <= 0) continue;


                decimal oldQty = aboveLimitedDate[lineLimitedDate.Key];
                decimal newDecreaseQty = decimal.Parse(lineOrder.OrderLine.Split('|')[1]);
                // When enough is left, the whole line is ordered and the dictionary quantity
                // drops; for example, 5 available and 3 ordered leaves 2.
                if (oldQty >= newDecreaseQty)
                {
                    newOrderList.Add(lineOrder.OrderLine);
                    aboveLimitedDate[lineLimitedDate.Key] = (oldQty - newDecreaseQty);
                    ppo.ProcessedPositionsWithIndex.Add(new Tuple<int, string>(lineOrder.Index, lineOrder.OrderLine));
                    continue;
                }

                if (oldQty <= 0 || newDecreaseQty <= 0) continue; // dublikaty uwzględnione po poprzedniej iteracji

                // Partial cover, for example 3 available for 'A|5|x'. 'A|3|x' is ordered, the
                // entry goes to 0, and 'A|2|x' is kept as a shortfall. The processed record holds
                // 'A|3|x', so the next call sees 'A|2|x'.
                string[] tmpOrder = lineOrder.OrderLine.Split('|');
                string updatedLineOrderQty = $"{tmpOrder[0]}|{oldQty}|{tmpOrder[2]}";
                newOrderList.Add(updatedLineOrderQty);
                aboveLimitedDate[lineLimitedDate.Key] = 0;

                string lineDetailsTail = $"{tmpOrder[0]}|{(newDecreaseQty - oldQty)}|{tmpOrder[2]}";
                ppo.MixedStockLackPositions.Add(new ReqOrder() { OrderLine = lineDetailsTail, Index = lineOrder.Index });
                ppo.ProcessedPositionsWithIndex.Add(new Tuple<int, string>(lineOrder.Index, updatedLineOrderQty));
            }

            // The trimmed list replaces the command's order list; lines with no positive matching
            // entry are left out.
            ppo.SetNewOrderList(newOrderList);
        }


    

        /// <summary>
        /// Matches processed records by line index, and only the first record per index is
        /// considered. A line recorded unchanged is dropped. A line recorded with a different text
        /// keeps its original quantity minus the recorded one, so 'A|5|x' against 'A|3|x' gives
        /// 'A|2|x'. An unrecorded line passes through as it is.
        /// </summary>
        public static List<ReqOrder> RemoveDecreaseProcessedPosition(List<ReqOrder> listaNrCyvedorIloscExt, List<Tuple<int, string>> linkedPositions)
        {
            List<ReqOrder> models = new List<ReqOrder>();

            foreach (var el in listaNrCyvedorIloscExt)
            {
                string[] tmp = el.OrderLine.Split('|');
                Tuple<int, string> fromProcessed = linkedPositions.FirstOrDefault(f => f.Item1 == el.Index);
                if (fromProcessed != null && el.OrderLine != fromProcessed.Item2)
                {
                    decimal newQty = decimal.Parse(tmp[1]) - decimal.Parse(fromProcessed.Item2.Split('|')[1]);
                    models.Add(new ReqOrder() { Index = el.Index, OrderLine = $"{tmp[0]}|{newQty}|{tmp[2]}" });
                    continue;
                }

                if(fromProcessed == null)
                {
                    models.Add(el);
                }
                    

            }
            return models;
        }

        /// <summary>
        /// Linear scan that compares only the text before the first '|' on both sides. The first
        /// match in key order wins, and no match returns a default pair with a null key and value
        /// 0.
        /// </summary>
        private static KeyValuePair<string, decimal> TryToGetValueFromDictionary(ref IDictionary<string, decimal> aboveLimitedDate, string req)
        {
            KeyValuePair<string, decimal> model = new KeyValuePair<string, decimal>();
            for (int i = 0; i < aboveLimitedDate.Count; i++)
            {
                var idx = aboveLimitedDate.ElementAt(i).Key.Split('|')[0];
                if (req.Split('|')[0] == idx)
                {
                    return aboveLimitedDate.ElementAt(i);
                }
            }
            return model;
        }

        public static void CheckStockAvailability(
            ref PurchaseProductOnlineCommandExtension ppo,
            List<ArticleAvailability> dbResult,
            int? mainBranchId,
            int currentBranchId,
            ref SortedDictionary<string, decimal> noStock,
            ref SortedDictionary<string, decimal> onStock)
        {
            List<string[]> lookingArticles = new List<string[]>();

            // Each line becomes its fields: [0] the article, [1] the quantity, [2] the third
            // field.
            ppo.ListaNrCyvedorIloscExt.ForEach(f => lookingArticles.Add(f.OrderLine.Split('|')));

            // Holds one entry per distinct article, and an entry is null when no row matches,
            // hence the null-safe lookups below.
            List<ArticleAvailability> result = GetArtAvailability(lookingArticles, dbResult, mainBranchId, currentBranchId);

            int i = 0;
            while (i < lookingArticles.Count)
            {
                // A quantity that does not parse counts as 0, so that line adds to neither
                // dictionary.
                decimal.TryParse(lookingArticles[i][1], out decimal qty);
                // What the branch's own stock covers goes on stock (and is taken from it), the rest
                // to the parent branch. The division by one drops the stock's trailing zeros, so a whole
                // quantity is written like the order's own (2, not 2.0000).
                ArticleAvailability art = result.FirstOrDefault(f => f?.PrefixIndex == lookingArticles[i][0]);
                decimal own = Math.Min(qty, art?.ArtQuantity?.Branch ?? 0) / 1.0000000000000000000000000000m;
                if (own > 0) { art.AdjustQuantity(own); onStock.AddOrUpdate($"{lookingArticles[i][0]}|{own}|{lookingArticles[i][2]}", own); }
                // Example: 5 ordered with 3 in branch stock gives 'A|3|x'=3 on stock and 'A|2|x'=2
                // to no stock. An article with no availability row sends all 5 to no stock.
                if (qty > own) noStock.AddOrUpdate($"{lookingArticles[i][0]}|{qty - own}|{lookingArticles[i][2]}", qty - own);
                i++;
            }
        }

        private static List<ArticleAvailability> GetArtAvailability(List<string[]> lookingArticles, List<ArticleAvailability> dbResult, int? mainBranchId, int currentBranchId)
        {
            List<ArticleAvailability> articleAvailabilityList = new List<ArticleAvailability>();
            List<string> artList = lookingArticles.Select(s => s[0]).Distinct().ToList();
            foreach(string art in artList)
            {
                // Articles whose id starts with "GUID" get no availability entry, so their whole
                // quantity goes to no stock.
                if(!art.StartsWith("GUID"))
                    articleAvailabilityList.Add(GetExistingPosition(art, dbResult, mainBranchId, currentBranchId));
            }
            return articleAvailabilityList;
        }

        private static ArticleAvailability GetExistingPosition(string lookingArticles, List<ArticleAvailability> dbResult, int? mainBranchId, int currentBranchId)
        {
            // With a main branch id, the row must also carry that main branch; the first matching
            // row is used.
            return (mainBranchId != null ? dbResult.FirstOrDefault(f => f.PrefixIndex == lookingArticles && f.MainBranchId == mainBranchId && f.BranchId == currentBranchId) :
                                            dbResult.FirstOrDefault(f => f.PrefixIndex == lookingArticles && f.BranchId == currentBranchId));
        }

        /// <summary>
        /// Merges response lines whose first field is the original index, so lines split across
        /// branches come back as one line in their old slot. qty must cover every index, or the
        /// writes go out of range. A Z/D line keeps its own position when no merged line takes that
        /// slot; otherwise it follows the merged lines.
        /// </summary>
        public static List<string> FixResultPosition(List<string> response, int qty) 
        {
            string[] result = new string[qty];
            List<Tuple<int, string>> comments = new List<Tuple<int, string>>();
                
            for(int i = 0; i < response.Count; i++)
            {
                // [1] jest automatycznie widoczne w odpowiedzi
                string[] tmp = response[i].Split('|');
                // [0] jest to numer indeksu w oryginalnej kolejności
                if(tmp[0] ==  "Z" || tmp[0] == "D")
                {
                    // Wpisanie komentarza do przedmiotu
                    comments.Add(new Tuple<int, string>(i, response[i]));
                    continue;
                }
                // The stored text drops field 0, so its fields 3 and 4 are the response's fields 4
                // and 5.
                int idx = int.Parse(tmp[0]);

                if(result[idx] == null)
                {
                    result[idx] = tmp[1] + "|" + tmp[2] + "|" + tmp[3] + "|" + tmp[4] + "|" + tmp[5] + "|" + tmp[6] + "|" + tmp[7];
                    continue;
                }

                string[] preliminary = result[idx].Split('|');

                // Later lines for the same index add their fields 4 and 5 to the stored sums and
                // supply the other fields. For example, '0|a|b|c|2|1|e|f' then '0|a|b|c|3|0|e|f'
                // give 'a|b|c|5|1|e|f'.
                int ilosc_zdawcza = int.Parse(tmp[4]) + int.Parse(preliminary[3]);
                int dostepnosc = int.Parse(tmp[5]) + int.Parse(preliminary[4]);

                result[idx] = $"{tmp[1]}|{tmp[2]}|{tmp[3]}|{ilosc_zdawcza}|{dostepnosc}|{tmp[6]}|{tmp[7]}";
            }

            List<string> rest = new List<string>();
            // A comment's slot is its position in response, not an original index.
            foreach (Tuple<int, string> comment in comments)
            {
                if (comment.Item1 < qty && result[comment.Item1] == null) result[comment.Item1] = comment.Item2;
                else rest.Add(comment.Item2);
            }

            // Slots that no line fills stay null in the returned list.
            return result.Concat(rest).ToList();
        }

        /// <summary>
        /// Index is the line's zero-based position in the input list; processed positions and
        /// shortfall lines are matched and tagged by it.
        /// </summary>
        public static List<ReqOrder> SetReqOrder(List<string> lista_nr_cyvedor_ilosc)
        {
            List<ReqOrder> list = new List<ReqOrder>();

            for (int i = 0; i < lista_nr_cyvedor_ilosc.Count; i++)
            {
                list.Add(new ReqOrder() { Index = i, OrderLine = lista_nr_cyvedor_ilosc[i] });
            }

            return list;
        }
    }

    public static class CollectionModificationExtensions
    {
        /// <summary>
        /// Merges by article. If a key with the same first field exists, it is replaced by one with
        /// the summed quantity that keeps the old third field, so 'A|3|x'=3 plus 'A|2|y' 2 gives
        /// 'A|5|x'=5. Otherwise v1 is added as given.
        /// </summary>
        public static void AddOrUpdate(this SortedDictionary<string, decimal> dictionary, string v1, decimal v2)
        {
            string lineId = v1.Split('|')[0];
            foreach (var item in dictionary)
            {
                string[] tmp = item.Key.Split('|');
                if (tmp[0] == lineId)
                {
                    decimal qty = dictionary[item.Key] + v2;
                    // Add comes before Remove and the method returns at once, so the enumeration
                    // never advances after the dictionary changes.
                    dictionary.Add($"{tmp[0]}|{qty}|{tmp[2]}", qty);
                    dictionary.Remove(item.Key);
                    return;
                }
            }
            dictionary.Add(v1, v2);
        }

       

    }



}
