/*
 * Returns branch data as a list of FiliaDto by handing the call straight to the injected IQueries
 * source, with no logic of its own.
 */
using SelroTro.MotoDB.DanePodmiotu.Models;
using System.Collections.Generic;

namespace SelroTro.MotoDB.DanePodmiotu
{
    public class DanePodmiotuDB : IDanePodmiotuG<FiliaDto>
    {
        private IQueries<FiliaDto> queries;

        public DanePodmiotuDB(IQueries<FiliaDto> _queries)
        {
            queries = _queries;
        }

        public List<FiliaDto> ZwrocDane()
        {
            return queries.GetDataAboutBranch();
        }
    }
}
