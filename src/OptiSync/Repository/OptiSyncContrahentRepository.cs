/*
 * Turns one contractor row from the PostgreSQL database into an AddContrahentMessage.
 * GetContrahentMessage is the entry point: LoadContrahentData reads the row together with its
 * currency symbol, then CreateContrahentMessage copies and converts the fields. Small private
 * helpers translate codes into enums, split the address, choose the tax number and country, and
 * wrap the account and short name into lists. Each database read uses its own connection, disposed
 * by a using block, and the class keeps no state between calls.
 */
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.MotoCls.Common.CountryCodes;
using SelroTro.MotoDB.OptiSync.Repository.DBO;
using OptiSync.Dto;
using OptiSync.Dto.AddContrahent;
using OptiSync.Enums;
using System;
using System.Collections.Generic;

namespace SelroTro.MotoDB.OptiSync.Repository
{
    public class OptiSyncContrahentRepository
    {
        /// <summary>
        /// Fields are copied without validation. Each helper writes straight into
        /// addContrahentMessage, so a field a helper skips keeps its default value.
        /// </summary>
        public AddContrahentMessage CreateContrahentMessage(DBO.Contrahent contrahent)
        {
            AddContrahentMessage addContrahentMessage = new AddContrahentMessage();

            addContrahentMessage.ZrodlowyId = contrahent.Kontr_Id;

            addContrahentMessage.Typ = DefineOptiSyncContrahentType(contrahent.Typ);
            addContrahentMessage.Kod = contrahent.Fiks;
            addContrahentMessage.Nazwa1 = contrahent.F_Nazwa;

            string pbr_kraj = contrahent.F_Panstwo;
            if (!string.IsNullOrEmpty(pbr_kraj))
            {
                // Kraj is set only when a country name is present; otherwise the message keeps its
                // default.
                addContrahentMessage.Kraj = UserCountryCodes.GetCountryCode2(pbr_kraj);
            }

            addContrahentMessage.Miasto = contrahent.F_Miejscowosc;

            string pbr_adres = contrahent.F_Ulica_Nr;
            FillAdressField(addContrahentMessage, pbr_adres);

            addContrahentMessage.KodPocztowy = contrahent.F_Kod;

            // Dashes are removed from the domestic tax number, for example "123-456-78-90" becomes
            // "1234567890". A null nip stays null.
            string pbr_nip = contrahent.Nip?.Replace("-", "");
            // The foreign tax number does two jobs below: any non-empty value marks the contractor
            // as a VAT payer, and for kind "K" it replaces the dash-stripped number.
            string pbr_nipx = contrahent.Nipx;
            string pbr_kindCountry = contrahent.Rodzaj_Kraj;
            string pbr_country = contrahent.F_Panstwo;
            FillNipFields(addContrahentMessage, pbr_nip, pbr_nipx, pbr_country, pbr_kindCountry);

            FillVatPayer(addContrahentMessage, pbr_nipx);

            addContrahentMessage.ExpoKraj = DefineOptiSyncContrahentCountryType(pbr_kindCountry);

            addContrahentMessage.Regon = contrahent.Regon;
            addContrahentMessage.Telefon = contrahent.Telefon;
            addContrahentMessage.Email = contrahent.Email_1;

            string pbr_numerKonta = contrahent.Numer_Konta;
            string pbr_waluta = contrahent.Waluta;
            addContrahentMessage.Rachunki = GetAccount(pbr_numerKonta, pbr_waluta);

            string pbr_skrot = contrahent.Skrot;
            addContrahentMessage.Atrybuty = GetAttributes(pbr_skrot);

            return addContrahentMessage;
        }
        private DBO.Contrahent LoadContrahentData(int contrahentId)
        {
            string sql = @"SELECT kontr_id,
									 typ,
									 rodzaj_kraj,
									 fiks,
									 f_nazwa,
									 f_panstwo,
									 f_miejscowosc,
									 f_ulica_nr,
									 f_kod,
									 nip,
									 nipx,
									 regon,
								     telefon,
								     email_1,
									 skrot,
									 numer_konta,
									 sw.symbol as waluta
                                    FROM kontrahent kon
                                    left join s_waluta sw on sw.nr_waluty = kon.nr_waluty
									where kon.kontr_id = :kontr_id";

            using (PgSqlConnection sqlConnection = new SVDBManager().GetConnectionPostG())
            {
                // Dapper's QueryFirst throws when no row matches the id. The left join keeps a
                // contractor that has no currency, and in that case Waluta maps to null.
                return sqlConnection.QueryFirst<DBO.Contrahent>(sql, new { kontr_id = contrahentId });
            }
        }

        public AddContrahentMessage GetContrahentMessage(int contrahentId)
        {
            DBO.Contrahent contrahent = this.LoadContrahentData(contrahentId);

            return CreateContrahentMessage(contrahent);
        }

        /// <summary>
        /// Only the two low bits of the type are read. For example, 7 &amp; 3 = 3 gives Both, 6
        /// &amp; 3 = 2 gives Supplier, 5 &amp; 3 = 1 gives Recipient, and 4 &amp; 3 = 0 gives None.
        /// </summary>
        private ContrahentType DefineOptiSyncContrahentType(int pbrType)
        {
            switch(pbrType & 3)
            {
                case 3:
                    return ContrahentType.Both;
                case 2:
                    return ContrahentType.Supplier;
                case 1:
                    return ContrahentType.Recipient;
                default:
                    return ContrahentType.None;
            }
        }

        /// <summary>
        /// "U" and "N" are the only codes mapped to Eu and NonEu. Every other value, including "K"
        /// and null, falls to Domestic.
        /// </summary>
        private ContrahentCountryType DefineOptiSyncContrahentCountryType(string pbrType)
        {
            switch(pbrType)
            {
                case "U":
                    return ContrahentCountryType.Eu;
                case "N":
                    return ContrahentCountryType.NonEu;
                default:
                    return ContrahentCountryType.Domestic;
            }
        }

        /// <summary>
        /// The first 30 characters go to Ulica and the rest to Adres. A 45-character address gives
        /// 30 plus 15 characters, and an address of exactly 30 gives Adres an empty string. A
        /// shorter address leaves Adres at its default.
        /// </summary>
        private void FillAdressField(AddContrahentMessage addContrahentMessage, string adress)
        {
            if (adress.Length >= 30)
            {
                addContrahentMessage.Ulica = adress.Substring(0, 30);
                addContrahentMessage.Adres = adress.Substring(30);
            }
            else
            {
                addContrahentMessage.Ulica = adress;
            }
        }

        /// <summary>
        /// This helper can only set the flag to true; without a foreign tax number PlatnikVAT keeps
        /// its default.
        /// </summary>
        private void FillVatPayer(AddContrahentMessage addContrahentMessage, string nipx)
        {
            if (!string.IsNullOrEmpty(nipx))
            {
                addContrahentMessage.PlatnikVAT = true;
            }
        }


        /// <summary>
        /// For kind "K", the foreign tax number is sent with the fixed country "PL". For any other
        /// kind, the dash-stripped domestic number is sent, and NipKraj comes from an ISO 3166
        /// alpha-2 lookup of the country name, but only when the name is non-empty.
        /// </summary>
        private void FillNipFields(AddContrahentMessage addContrahentMessage, string nip, string nipx, string country, string kind_country)
        {
            if (kind_country == "K")
            {
                addContrahentMessage.Nip = nipx;
                addContrahentMessage.NipKraj = "PL";
            }
            else
            {
                addContrahentMessage.Nip = nip;

                if (!string.IsNullOrEmpty(country))
                {
                    addContrahentMessage.NipKraj = new CountryCodes_ISO3166_ALPHA2().GetCountryCode(country);
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when there is no account number. Otherwise it
        /// returns a one-element list that pairs the number with the currency symbol, which may be
        /// null.
        /// </summary>
        private List<Account> GetAccount(string account, string currency)
        {
            if(string.IsNullOrEmpty(account))
            {
                return null;
            }
            return new List<Account>()
            {
                new Account()
                {
                    Numer = account,
                    Waluta = currency
                }
            };
        }

        /// <summary>
        /// Always returns exactly one attribute under a fixed code, even when the short name is
        /// null.
        /// </summary>
        private List<global::OptiSync.Dto.Attribute> GetAttributes(string shortcut)
        {
            return new List<global::OptiSync.Dto.Attribute>()
            {
                new global::OptiSync.Dto.Attribute()
                {
                    AtrybutKod = "Nazwa skrócona",
                    AtrybutWartosc = shortcut
                }
            };
        }
    }
}
