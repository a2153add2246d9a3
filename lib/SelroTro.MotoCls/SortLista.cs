using System.Collections.Generic;

namespace SelroTro.MotoCls
{
    /// <summary>A list kept sorted, so that Zawiera (contains) is a binary search.</summary>
    public class SortLista<T> : List<T>
    {
        private readonly IComparer<T> _porownanie;

        public SortLista(IComparer<T> porownanie) { _porownanie = porownanie; }

        public void Dodaj(T element)
        {
            int i = BinarySearch(element, _porownanie);
            Insert(i < 0 ? ~i : i, element);
        }

        public bool Zawiera(T element)
        {
            return BinarySearch(element, _porownanie) >= 0;
        }
    }
}
