/*
 * Plain field-only record linking FiliaId to FiliaIdNadrzedna, with an optional
 * KontrahentTechniczny.
 */
using System;

namespace SelroTro.MotoDB.DtoFilia
{
    public class DtoFiliaPodrzedna
    {
        public int FiliaIdNadrzedna;
        public int FiliaId;
        public Int32? KontrahentTechniczny;
    }
}
