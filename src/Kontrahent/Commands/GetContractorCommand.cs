/*
 * Enums for contractor e-commerce command modes and for combinable contractor lookup flags.
 */
using Dapper;
using System;

namespace SelroTro.MotoDB.Kontrahent.Commands
{
    public enum ContractorECommerceDBCommandsMode
    {
        API, 
        BaseLinker
    }

    /// <summary>
    /// Values are powers of two so they combine with |; FiksAndCyveDor is 1 | 2 = 3, and None (0)
    /// means no flag is set.
    /// </summary>
    [Flags]
    enum GetContractorFlag
    {
        None = 0,
        Fiks = 1,
        NrCyvedor = 2,
        ContractorId = 4,
        FiksAndCyveDor = Fiks | NrCyvedor,
        NIP = 8,
    }
}
