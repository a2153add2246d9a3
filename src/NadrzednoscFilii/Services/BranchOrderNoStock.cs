/*
 * Sends the articles that the branch cannot supply from its own stock. SendOrder first copies the
 * raw quantities into BelowLimitedDate. It then trims the shared command to those quantities and
 * forwards it to the wrapped handler. Nothing in this class fills AboveLimitedDate. Any entries
 * that outside code puts there go first through HandleSpecialBranchToMP, so the positions they
 * consume are recorded on the command before the Handle pass.
 */
using SelroTro.MotoDB.NadrzednoscFilii.Abstract;
using SelroTro.MotoDB.NadrzednoscFilii.Models;
using SelroTro.MotoDB.NadrzednoscFilii.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.NadrzednoscFilii.Services
{
    public class BranchOrderNoStock : IBranchOrder
    {

        private readonly SortedDictionary<string, decimal> _rawData;
        private readonly int _currentBranchId;
        public SortedDictionary<string, decimal> AboveLimitedDate;
        public SortedDictionary<string, decimal> BelowLimitedDate;

        public BranchOrderNoStock(
            SortedDictionary<string, decimal> rawData,
            int branchId)
        {
            _rawData = rawData;
            _currentBranchId = branchId;
            AboveLimitedDate = new SortedDictionary<string, decimal>();
            BelowLimitedDate = new SortedDictionary<string, decimal>();
        }

        public List<string> SendOrder(BranchOrderDTO boDto)
        {
            List<string> result = new List<string>();
            // Must run before the checks below, because it is what fills BelowLimitedDate.
            CheckTime(boDto.GetSelectedDateTimes, boDto.Now);
            if (AboveLimitedDate.Any())
            {
                var sfs = CollectionModification.AdjustArticleListBasedOnQty(boDto.PPO, AboveLimitedDate);
                result.AddRange(boDto.PP.HandleSpecialBranchToMP(sfs));
            }
            if (BelowLimitedDate.Any())
            {
                var sfs = CollectionModification.AdjustArticleListBasedOnQty(boDto.PPO, BelowLimitedDate);
                // The command was already trimmed by any earlier order that shares it, so only its
                // unprocessed remainder reaches Handle.
                result.AddRange(boDto.PP.Handle(sfs));
            }
            return result;
        }

        public void CheckTime(List<BranchOrderDateTimes> GetSelectedDateTimes, DateTime now)
        {
            // Dictionary Add rejects repeated keys, so a second SendOrder on the same instance
            // re-adds the same keys and throws ArgumentException.
            CollectionModification.AddAllToDictionary(ref BelowLimitedDate, _rawData);
        }
    }
}
