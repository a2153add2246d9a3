/*
 * Builds the head-office identity and address data for JPK definitions from the s_filia row
 * flagged centrala = 'T'. Query loads that row through a private Dapper call and throws if it is
 * missing. It then copies the columns into DaneCentraliDto, choosing one of the two street
 * columns. DaneFiliiDto is the flat shape that Dapper fills by column name.
 */
using Dapper;
using SelroTro.Ogolne.Exceptions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using System.Data;

namespace SelroTro.MotoDB.Slowniki
{
    public class MainBranchRepository : IMainBranchRepository
    {
        private readonly IDbConnection _dbConnection;

        public MainBranchRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Throws MainBranchNotConfiguredException when no head-office row exists; if more than one
        /// exists, the exception comes from QuerySingleOrDefault instead.
        /// </summary>
        public DaneCentraliDto Query()
        {
            var podmiot = ZaladujPodmiot();
            if (podmiot == null)
                throw new MainBranchNotConfiguredException();

            // For the street, ulica_bez_numeru is used when it is non-empty, and ulica is used
            // otherwise; every other field is copied directly and may be null.
            return new DaneCentraliDto
            {
                PelnaNazwa = podmiot.nazwa,
                Nip = podmiot.nip,
                Regon = podmiot.regon,
                KodUrzedu = podmiot.kod_us,
                Adres = new AdresCentraliDto
                {
                    Ulica = !string.IsNullOrEmpty(podmiot.ulica_bez_numeru) ? podmiot.ulica_bez_numeru : podmiot.ulica,
                    NrDomu = podmiot.nr_domu,
                    NrLokalu = podmiot.nr_lokalu,
                    Miejscowosc = podmiot.miasto,
                    Gmina = podmiot.gmina,
                    Powiat = podmiot.powiat,
                    Wojewodztwo = podmiot.wojewodztwo,
                    Kraj = podmiot.kraj,
                    KodPocztowy = podmiot.kod,
                    Poczta = podmiot.poczta,
                },
                Email = podmiot.email,
            };
        }
        private DaneFiliiDto ZaladujPodmiot()
        {
            const string sql = @"SELECT centrala, nazwa, ulica, ulica_bez_numeru, nr_domu, nr_lokalu, kod, poczta, miasto, gmina, powiat, wojewodztwo, kraj, nip, regon, kod_us, email
                                FROM s_filia WHERE centrala='T'";
            // The selected centrala column has no matching property on DaneFiliiDto, so Dapper
            // skips it.
            return _dbConnection.QuerySingleOrDefault<DaneFiliiDto>(sql);
        }

        /// <summary>
        /// Property names must match the selected column names, because the SQL uses no aliases.
        /// </summary>
        public class DaneFiliiDto
        {
            public string nazwa { get; set; }
            public string nip { get; set; }
            public string regon { get; set; }
            public string kod_us { get; set; }
            public string ulica { get; set; }
            public string ulica_bez_numeru { get; set; }
            public string nr_domu { get; set; }
            public string nr_lokalu { get; set; }
            public string miasto { get; set; }
            public string gmina { get; set; }
            public string powiat { get; set; }
            public string wojewodztwo { get; set; }
            public string kraj { get; set; }
            public string kod { get; set; }
            public string poczta { get; set; }
            public string email { get; set; }
        }
    }
}
