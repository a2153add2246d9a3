using System.Collections.Generic;

namespace SelroTro.MotoDB.DanePodmiotu
{
    /// <summary>Gives the data of the company (its branches).</summary>
    public interface IDanePodmiotuG<T>
    {
        List<T> ZwrocDane();
    }
}
