/*
 * Looks up an invoice's PDF on disk and returns its bytes. The invoice number becomes a file name.
 * That name is searched first in dated subfolders of the documents folder and then in the folder
 * itself. A miss or an exception yields null, and exceptions are written to the error log.
 */
using System;
using System.Linq;
using System.IO;

namespace SelroTro.MotoDB
{
    public class SVMotoFaktura : SVDBManager
    {
        public byte[] ZwrocFakturePdf(int kontrId, string numerFaktury, DateTime dataWystawienia, string sciezkaDokumenty)
        {
            try
            {
                // Spaces and slashes both become underscores, so "FA 7/A1" turns into
                // "FA_7_A1.pdf", and after the prefix below into "O_FA_7_A1.pdf".
                string pelnaNazwa = numerFaktury.Replace(' ','_').Replace('/','_') + ".pdf";
                DirectoryInfo di = new DirectoryInfo(sciezkaDokumenty);

                // Only numbers beginning with "FA" are looked up; any other number returns null
                // before a folder is searched.
                if (!numerFaktury.StartsWith("FA"))
                {
                    return null;
                }
                else
                {
                    pelnaNazwa = "O_" + pelnaNazwa;
                }

                string sciezka = "";
                FileInfo[] fiPliki = null;

                // Only subfolders created on or after the issue date are searched. The first one
                // holding the file, in the order GetDirectories returns them, wins.
                foreach (DirectoryInfo subdi in di.GetDirectories().Where(subdi => subdi.CreationTime >= dataWystawienia))
                {
                    fiPliki = subdi.GetFiles(pelnaNazwa, SearchOption.TopDirectoryOnly);
                    if (fiPliki.Length > 0)
                    {
                        sciezka = fiPliki[0].FullName;
                        break;
                    }
                }
                //jeżeli nie został odnaleziony
                if (sciezka == "")
                {
                    fiPliki = di.GetFiles(pelnaNazwa, SearchOption.TopDirectoryOnly);
                    if (fiPliki.Length > 0)
                    {
                        sciezka = fiPliki[0].FullName;
                    }
                }

                // By this point fiPliki holds the last search made, so an empty result means the
                // file was found nowhere. An empty sciezka is also rejected by File.Exists below.
                if (fiPliki != null && fiPliki.Length == 0)
                {
                    return null;
                }

                if (!File.Exists(sciezka)) return null;

                byte[] pdfDane;
                using (FileStream fs = new FileStream(sciezka, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // The whole file is read a byte at a time into one array sized from the
                        // stream length.
                        long numBytes = fs.Length;
                        pdfDane = new byte[numBytes];
                        for (long i = 0; i < numBytes; i++)
                        {
                            pdfDane[i] = (byte)br.ReadByte();
                        }
                        br.Close();
                        fs.Close();
                    }
                }
                return pdfDane;
            }
            catch (Exception el)
            {
                // A missing documents folder also ends here, since GetDirectories throws for it.
                var _log = new SVLog();
                _log.ZapiszBlad("ZwrocFakturePdf " + numerFaktury, "", el);
                return null;
            }
        }
    }
}
