namespace SelroTro.Ogolne
{
    /// <summary>Base of the file exports: the target folder and the escaping of a value written into a CSV field.</summary>
    public class CLExportFile
    {
        protected string Sciezka { get; }

        public CLExportFile(string path) { Sciezka = path; }

        /// <summary>
        /// A value as CSV field text: null as empty, line breaks as spaces, and each double quote doubled, so a
        /// value can be written inside quotes ("a \"b\"" -> a ""b"").
        /// </summary>
        protected string FormatCSV(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            return value.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace("\"", "\"\"");
        }
    }
}
