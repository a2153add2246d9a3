using System;
using SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Repositories
{
    /// <summary>Cash-register reports closed on one day and their items.</summary>
    public interface IXpertisCashRegistryDtoRepository
    {
        XpertisRaportKasowyDto[] QueryCashRegistryReports(DateTime dateTime);
        XpertisDokumentKasowyDto[] QueryCashRegistryReportItems(int cashRegistryReportId);
    }
}
