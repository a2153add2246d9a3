/*
 * Contract for sending a branch order built from its DTO, returning string lines.
 */
using SelroTro.MotoDB.NadrzednoscFilii.Models;
using System.Collections.Generic;

namespace SelroTro.MotoDB.NadrzednoscFilii.Abstract
{
    public interface IBranchOrder
    {
        List<string> SendOrder(BranchOrderDTO boDto);
    }
}
