/*
 * Fetches one company's record from the CEIDG REST service by tax number and maps the JSON reply
 * onto the plain classes below, which Json.NET fills by property name. The client is created once
 * per instance with the configured base address. Each GetCompany call builds the request path from
 * a configured prefix plus the number and sets a JWT authenticator on the shared client before
 * executing the request.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Net;

namespace SelroTro.MotoDB.CEIDG
{
    public class CEIDGClass
	{
		private RestClient _client;

		public CEIDGClass()
		{
			// The base address is read once, here, so changing the configured value later does not
			// affect an instance that already exists.
			_client = new RestClient(Ogolne.CLOgolne.CEIDGBaseURL);

		}

		public Firma GetCompany(string nip)
		{
			var request = new RestRequest($@"{Ogolne.CLOgolne.CEIDGRequestURL}{nip}", RestSharp.Method.GET);

			_client.Authenticator = new JwtAuthenticator(Ogolne.CLOgolne.CEIDGToken);

			try
			{
				IRestResponse response = _client.Execute(request);

                // Any status other than 200 returns null without logging, and RestSharp reports
                // transport failures as a non-OK status rather than an exception.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var ceidg = JsonConvert.DeserializeObject<CEIDGResponse>(response.Content);

					// Only the first company in the list is returned, and a null body gives null.
					// An empty or missing list throws, and the catch below turns that into a
					// logged null.
					return ceidg?.firmy[0];
                }

                return null;
            }
			catch (Exception)
            {
                var logger = new SVLog();
                logger.ZapiszBlad("GetCompany", $"Wystąpił błąd podczas próby pobrania danych firmy z bazy CEIDG", null);
            }

			return null;
        }
	}

	public class CEIDGResponse
    {
		/// <summary>
		/// This is the only property of the response that GetCompany reads.
		/// </summary>
		public Firma[] firmy { get; set; }
		public int count { get; set; }
		public Links links { get; set; }
		public Properties properties { get; set; }
	}

    public class Firma
    {
		public string id { get; set; }
		public string nazwa { get; set; }
		public Adres adresDzialalnosci { get; set; }
		public Adres adresKorespondencyjny { get; set; }
		public Wlasciciel wlasciciel { get; set; }
		public Obywatelstwo[] obywatelstwa { get; set; }
		public string[] pkd { get; set; }
		public string pkdGlowny { get; set; }
		public Spolki spolki { get; set; }
		public DateTime dataRozpoczecia { get; set; }
		public string status { get; set; }
		public int numerStatusu { get; set; }
		public int wspolnoscMajatkowa { get; set; }
		public string link { get; set; }
	}

	public class Adres
    {
		public string ulica { get; set; }
		public string budynek { get; set; }
		public string lokal { get; set; }
		public string miasto { get; set; }
		public string wojewodztwo { get; set; }
		public string powiat { get; set; }
		public string gmina { get; set; }
		public string kraj { get; set; }
		public string kod { get; set; }
		public string terc { get; set; }
		public string simc { get; set; }
		public string ulic { get; set; }
	}

    public class Wlasciciel
    {
		public string imie { get; set; }
		public string nazwisko { get; set; }
		public string nip { get; set; }
		public string regon { get; set; }
	}

	public class Obywatelstwo
    {
		public string symbol { get; set; }
		public string kraj { get; set; }
	}

	public class Spolki
    {
		public string nip { get; set; }
		public string regon { get; set; }
	}

	public class Properties
    {
		public string title { get; set; }
		public string description { get; set; }
		public string language { get; set; }
		public string provider { get; set; }
		public DateTime datePublished { get; set; }
	}

	public class Links
    {
		public string next { get; set; }
		public string prev { get; set; }
		public string self { get; set; }
		public string first { get; set; }
		public string last { get; set; }
	}
}
