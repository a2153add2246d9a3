/*
 * Sends the articles that the branch covers from its own stock, through the same two passes as the
 * no-stock order. Every raw entry lands in BelowLimitedDate and goes through the wrapped handler's
 * Handle. Any AboveLimitedDate entries go through HandleSpecialBranchToMP first, and only outside
 * code can add those.
 */
using SelroTro.MotoDB.NadrzednoscFilii.Abstract;
using SelroTro.MotoDB.NadrzednoscFilii.Models;
using SelroTro.MotoDB.NadrzednoscFilii.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.NadrzednoscFilii.Services
{
    public class BranchOrderOnStock : IBranchOrder
    {
        private readonly SortedDictionary<string, decimal> _rawData;
        private readonly int _currentBranchId;
        public SortedDictionary<string, decimal> AboveLimitedDate;
        public SortedDictionary<string, decimal> BelowLimitedDate;

        public BranchOrderOnStock(
            SortedDictionary<string, decimal> rawData, 
            int branchId)
        {
            _rawData = rawData;
            _currentBranchId = branchId;
            AboveLimitedDate = new SortedDictionary<string, decimal>();
            BelowLimitedDate = new SortedDictionary<string, decimal>();
        }

        /// <summary>
        /// Each pass trims the shared command and lowers the dictionary quantities it consumes. A
        /// later order that reuses the same command therefore skips or shortens the positions
        /// handled here.
        /// </summary>
        public List<string> SendOrder(BranchOrderDTO boDto)
        {
            List<string> result = new List<string>();
            CheckTime(boDto.GetSelectedDateTimes, boDto.Now);
            if (AboveLimitedDate.Any())
            {
                var sfs = CollectionModification.AdjustArticleListBasedOnQty(boDto.PPO, AboveLimitedDate);
                result.AddRange(boDto.PP.HandleSpecialBranchToMP(sfs));
            }
            if (BelowLimitedDate.Any())
            {
                var sfs = CollectionModification.AdjustArticleListBasedOnQty(boDto.PPO, BelowLimitedDate);
                result.AddRange(boDto.PP.Handle(sfs));
            }
            return result;
        }

        private void CheckTime(List<BranchOrderDateTimes> GetSelectedDateTimes, DateTime now)
        {
            // Add throws on a repeated key, so calling SendOrder twice on one instance raises
            // ArgumentException.
            CollectionModification.AddAllToDictionary(ref BelowLimitedDate, _rawData); // na stanie wszystko zostaje
        }

    }
}
