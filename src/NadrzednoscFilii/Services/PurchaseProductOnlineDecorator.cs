/*
 * Splits an online purchase between a branch's own stock and its parent branch before ordering.
 * Handle resolves the branch and its main branch, fetches availability per article, and fills
 * OnStock and NoStock. It then builds one branch order per non-empty dictionary and lets each send
 * the same command through an inner handler built from the same dependencies. OnStock is sent
 * before NoStock. Both share one command, and its processed-position list carries what the first
 * order took into the second.
 */
using SelroTro.MotoDB.NadrzednoscFilii.Abstract;
using SelroTro.MotoDB.NadrzednoscFilii.Models;
using SelroTro.MotoDB.NadrzednoscFilii.Services.Source;
using SelroTro.MotoDB.NadrzednoscFilii.Utilities;
using SelroTro.MotoDB.Online;
using SelroTro.ProfiBiznesWS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.NadrzednoscFilii.Services
{
    public class PurchaseProductOnlineDecorator : PurchaseProductsOnlineCommandHandler
    {
        private readonly IBranchRepository _repo;
        /// <summary>
        /// Receives every order that Handle sends, through the DTO passed to each branch order.
        /// </summary>
        private readonly PurchaseProductsOnlineCommandHandler _pp;
        private int _currentBranchId;
        private int? _mainBranchId;

        /// <summary>
        /// Keys are 'article|qty|field' lines and values are the quantities. Neither dictionary is
        /// cleared, so a second Handle on the same instance starts with the earlier entries.
        /// </summary>
        public SortedDictionary<string, decimal> OnStock = new SortedDictionary<string, decimal>();
        public SortedDictionary<string, decimal> NoStock = new SortedDictionary<string, decimal>();

        public PurchaseProductOnlineDecorator(
            IWebServiceLogger webServiceLogger,
            IExternalPurchaseSelroTroService externalService,
            IInternetProtocolProvider protocolProvider,
            IBranchRepository repo) : base(webServiceLogger, externalService, protocolProvider)
        {
            _repo = repo;
            _pp = new PurchaseProductsOnlineCommandHandler(
              webServiceLogger, externalService, protocolProvider);
        }

        public List<string> Handle(PurchaseProductOnlineCommandExtension ppo, DateTime selecteTime)
        {
            List<string> result = new List<string>();
            
            // sprawdzenie z jakiej filii przychodzi
            _currentBranchId = GetBranchIdByContractor(ppo);
            // Null when the repository gives no main branch; the availability match then checks
            // only the current branch.
            _mainBranchId = GetMainBranchId(_currentBranchId);
            // Must run after both branch ids are set, since the stock split filters availability
            // rows by them.
            CheckStockAvailability(ref ppo);

            var dates = GetSelectedDateTimes();
            var boDto = BranchOrderFactory(_currentBranchId);
            if (boDto.Any())
            {
                for (int i = 0; i < boDto.Count; i++)
                {
                    // Each order gets a fresh DTO, but ppo is the same object, so the second order
                    // sees the positions the first recorded on it.
                    BranchOrderDTO bo = new BranchOrderDTO(dates, selecteTime, _pp, ppo);
                    result.AddRange(boDto[i].SendOrder(bo));
                }
            }

            return result;
        }

        private List<BranchOrderDateTimes> GetSelectedDateTimes()
        {
            return _repo.GetSelectedDateTimes();
        }

        private List<IBranchOrder> BranchOrderFactory(int branchId)
        {
            List<IBranchOrder> models = new List<IBranchOrder>();

            if (OnStock.Any()) { models.Add(new BranchOrderOnStock(OnStock, branchId)); }
            if (NoStock.Any()) { models.Add(new BranchOrderNoStock(NoStock, branchId)); }

            return models;
        }

        public void CheckStockAvailability(ref PurchaseProductOnlineCommandExtension ppo)
        {
            List<ArticleAvailability> dbResult = GetArticleAvailabilities(ref ppo, _currentBranchId);

            // With no lines or no availability result, both dictionaries stay as they were.
            if (ppo.ListaNrCyvedorIlosc.Any() == false || dbResult == null) return;

            CollectionModification.CheckStockAvailability(ref ppo, dbResult, _mainBranchId, _currentBranchId, ref NoStock, ref OnStock);
        }

        public List<ArticleAvailability> GetArticleAvailabilities(ref PurchaseProductOnlineCommandExtension articles, int branchId)
        {
            // Numer indeksu oryginalnego do sprawdzania
            List<ArticleAvailability> result = new List<ArticleAvailability>();
           
            // Queries the repository once per article, meaning the text before the first '|'. Each
            // returned row is tagged with the index of the first line that asked for it. An
            // article whose query returned no rows is queried again for each later line.
            foreach(ReqOrder el in articles.ListaNrCyvedorIloscExt)
            {
                if(IsAlreadyOnList(el, ref result)) { continue; }

                
                 List<ArticleAvailability> tmp  = _repo.GetArticleAvailabilities(new List<string>() { el.OrderLine.Split('|')[0] }, branchId);
                tmp.ForEach(f => f.OriginalIndex = el.Index);

                result.AddRange(tmp);
            }

            return result;
        }

        private bool IsAlreadyOnList(ReqOrder ro, ref List<ArticleAvailability> articles)
        {
            // Matches on PrefixIndex of rows already fetched, so it only sees articles for which
            // the repository returned something.
            return articles.Select(s => s.PrefixIndex).Any(a => a == ro.OrderLine.Split('|')[0]);
        }

        private int GetBranchIdByContractor(PurchaseProductsOnlineCommand ppo)
        {
            return _repo.GetBranchByContractor(ppo);
        }

        private int? GetMainBranchId(int branchId)
        {
            return _repo.GetMainBranchId(branchId);
        }
    }

}
