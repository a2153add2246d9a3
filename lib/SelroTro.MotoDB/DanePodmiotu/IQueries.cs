using System.Collections.Generic;

namespace SelroTro.MotoDB.DanePodmiotu
{
    /// <summary>Reads the data of the company's branches.</summary>
    public interface IQueries<T>
    {
        List<T> GetDataAboutBranch();
    }
}
