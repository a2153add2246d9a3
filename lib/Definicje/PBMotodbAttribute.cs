using System;

namespace Definicje
{
    /// <summary>Marks a data-layer method with its module and function name (and a description) for the permission/function dictionary.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public class PBMotodbAttribute : Attribute
    {
        public PBMotodbAttribute(string modul, string funkcja)
        {
            Modul = modul;
            Funkcja = funkcja;
        }

        public string Modul { get; }
        public string Funkcja { get; }
        public string Description { get; set; }
    }
}
