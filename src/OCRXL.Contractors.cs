/*
 * Finds or creates contractor address records in the ERP database. Lookups build SQL text from
 * quote-doubled values and read back one number, where 0 means nothing was found. DodajKontrahenta
 * first tries ZnajdzAdresKontrahenta with two address types. Only if both miss does it register a
 * new address through the native API: it marshals a structure to unmanaged memory, calls
 * NowyAdres, then calls ZamknijAdres. SplitUlica and SplitNazwa cut street and name text into the
 * length-limited fields of that structure.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using Comarch.OCR.Model;
using cdn_api;

namespace OCRXL
{
  public partial class OCRXL : IOCRXL
  {
    /// <summary>
    /// Returns the number parsed from the query result. An empty nip, a failing query or
    /// non-integer text all give 0, because TryParse leaves res at 0 when it fails.
    /// </summary>
    private Int32 ZnajdzKontrahenta(String nip, Int32 typ)
    {
        String strres;
        Int32 res;

        if (String.IsNullOrEmpty(nip))
            return 0;

        // _czyPSQL picks which dialect fragment fills each slot; the other slot gets an empty
        // string.
        String strsql = String.Format("[ZAPYTANIE_OPCJI] {0} {1} {2} {3}",
            EscapujSqlTekst(nip),
            _czyPSQL ? "" : "[FRAGMENT_A]",
            _czyPSQL ? "[FRAGMENT_B]" : "",
            typ);

        if (ExecSQL_String(strsql, out strres, 0) != 0)
            strres = "[WYNIK_BLEDU]";
        Int32.TryParse(strres, out res);
        return res;
    }

    #region Kontrahenci
    /// <summary>
    /// Returns the id of a matching or newly created address, or 0 when kontrahent is null or
    /// creation fails.
    /// </summary>
    int DodajKontrahenta(Contractor kontrahent, int kntNumer)
    {
      String NazwaKontrahenta, KontrahentNazwa1, KontrahentNazwa2, KontrahentNazwa3, KontrahentUlica;
      String UlicaPodzielona1, UlicaPodzielona2;
      String NumerDomu, NumerLokalu;
      int sprzedawca;
      int uchwyt;
      int _wywolajAPI;

	  if (kontrahent == null)
        return 0;

      NazwaKontrahenta = kontrahent.CompanyName?.Replace(" ", "");
      NumerDomu = "";
      if (!String.IsNullOrEmpty(kontrahent.StreetNumber))
        NumerDomu = " " + kontrahent.StreetNumber;
      NumerLokalu = "";
      if (!String.IsNullOrEmpty(kontrahent.ApartmentsNumber))
        NumerLokalu = "[SEPARATOR_LOKALU]" + kontrahent.ApartmentsNumber;
      // Lookup keys drop every space. For example, street "Main St", number "5" and apartment "2"
      // become MainSt5, then the separator and 2, all without spaces.
      KontrahentUlica = String.Concat(kontrahent.Street, kontrahent.StreetNumber, NumerLokalu).Replace(" ", "");

      // The two address types are tried in order; the second query runs only when the first
      // returns 0.
      sprzedawca = ZnajdzAdresKontrahenta(kontrahent, 864, kntNumer, NazwaKontrahenta, KontrahentUlica);
      if (sprzedawca == 0)
        sprzedawca = ZnajdzAdresKontrahenta(kontrahent, 896, kntNumer, NazwaKontrahenta, KontrahentUlica);

      if (sprzedawca == 0)
      {
		// uchwyt is passed by ref to both NowyAdres and ZamknijAdres, so a handle set by the first
		// call reaches the second.
		uchwyt = 0;

		XLAdresInfo_20220 Adres;
		IntPtr KluczADR, Bufor;
		int DlugoscStruktur;
		Adres = new XLAdresInfo_20220();
		Adres.Wersja = cdn_api.cdn_api.XL_APIVER;
		Adres.Tryb = 2;
		Adres.NipE = kontrahent?.Tin;
		Adres.KntTyp = 32;	//kontrahent
		Adres.KntNumer = kntNumer;
		Adres.Wojewodztwo = kontrahent?.Voivodeship?.ToLower();          
		Adres.Miasto = kontrahent?.City;
		Adres.KodP = kontrahent?.PostCode;		
		// Unlike the lookup key, the stored street keeps a space before the house number before
		// SplitUlica cuts it into two fields.
		SplitUlica(String.Concat(kontrahent.Street, NumerDomu, NumerLokalu), out UlicaPodzielona1, out UlicaPodzielona2);
		Adres.Ulica = UlicaPodzielona1;
		Adres.Adres = UlicaPodzielona2;

		SplitNazwa(kontrahent.CompanyName, out KontrahentNazwa1, out KontrahentNazwa2, out KontrahentNazwa3);				
		Adres.Nazwa1 = KontrahentNazwa1;
		Adres.Nazwa2 = KontrahentNazwa2;
		Adres.Nazwa3 = KontrahentNazwa3;

		DlugoscStruktur = Marshal.SizeOf(Adres);
		KluczADR = Marshal.AllocHGlobal(DlugoscStruktur);
		Bufor = Marshal.AllocHGlobal(0);
		Marshal.StructureToPtr(Adres, KluczADR, false);
		// Starting at -1 means a missing _wnetrzeAPI delegate goes to ObsluzBladAPI as a failure
		// rather than passing as success.
		_wywolajAPI = -1;
		if (_wnetrzeAPI != null)
		   _wywolajAPI = _wnetrzeAPI(_adresERP, FunkcjeAPI.NowyAdres, KluczADR, Bufor, ref uchwyt);

		// The structure is copied back before FreeHGlobal so that GIDNumer written by the API can
		// be read.
		Marshal.PtrToStructure(KluczADR, Adres);
		Marshal.FreeHGlobal(KluczADR);
		Marshal.FreeHGlobal(Bufor);

		if (_wywolajAPI != 0)
		{
		   ObsluzBladAPI(3, _wywolajAPI, FunkcjeAPI.NowyAdres, "");
		}
		else
		{
		   // The new address is closed only after NowyAdres succeeds. On failure sprzedawca stays
		   // 0 and the error goes to ObsluzBladAPI.
		   sprzedawca = Adres.GIDNumer;

		   XLZamkniecieAdresuInfo_20220 ZamknijAdres;
		   IntPtr KlAdresu;

		   ZamknijAdres = new XLZamkniecieAdresuInfo_20220();
		   ZamknijAdres.Wersja = cdn_api.cdn_api.XL_APIVER;
		   DlugoscStruktur = Marshal.SizeOf(ZamknijAdres);
		   KlAdresu = Marshal.AllocHGlobal(DlugoscStruktur);
		   Bufor = Marshal.AllocHGlobal(0);
		   Marshal.StructureToPtr(ZamknijAdres, KlAdresu, false);
		   _wywolajAPI = -1;
		   if (_wnetrzeAPI != null)
		      _wywolajAPI = _wnetrzeAPI(_adresERP, FunkcjeAPI.ZamknijAdres, KlAdresu, Bufor, ref uchwyt);

		   Marshal.PtrToStructure(KlAdresu, ZamknijAdres);
		   Marshal.FreeHGlobal(KlAdresu);
		   Marshal.FreeHGlobal(Bufor);

		   if (_wywolajAPI != 0)
		      ObsluzBladAPI(3, _wywolajAPI, FunkcjeAPI.ZamknijAdres, "");
		}
      }

      // This runs whether the address was found, created or not obtained, and passes whatever
      // sprzedawca holds.
      if (kontrahent.ActiveVatTaxpayer)
        OznaczCzynnegoPodatnikaVat(sprzedawca, kontrahent?.Tin);
		return sprzedawca;
	}

    /// <summary>
    /// kontrahent must be non-null here. Without a company name, only TIN and address type filter
    /// the query. Otherwise name, space-free street, city, postcode and kntNumer are matched as
    /// well.
    /// </summary>
    int ZnajdzAdresKontrahenta(Contractor kontrahent, int typAdresu, int kntNumer, string nazwa, string adres)
    {
      String strres, strsql;
      int res;

      if (String.IsNullOrEmpty(kontrahent.CompanyName))
      {
        strsql = String.Format("[ZAPYTANIE_ADRESU_PO_NIP] {0} {1} {2} {3} {4}",
          EscapujSqlTekst(kontrahent?.Tin),
          _czyPSQL ? "" : "[FRAGMENT_C]",
          typAdresu,
          _czyPSQL ? "" : "[FRAGMENT_A]",
          _czyPSQL ? "[FRAGMENT_B]" : "");
      }
      else
      {
        strsql = String.Format("[ZAPYTANIE_ADRESU] {0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10}",
          EscapujSqlTekst(kontrahent?.Tin),
          EscapujSqlTekst(nazwa),
          EscapujSqlTekst(adres),
          EscapujSqlTekst(kontrahent?.City),
          EscapujSqlTekst(kontrahent?.PostCode),
          _czyPSQL ? "" : "[FRAGMENT_C]",
          kntNumer,
          typAdresu,
          _czyPSQL ? "[FRAGMENT_E]" : "[FRAGMENT_D]",
          _czyPSQL ? "" : "[FRAGMENT_A]",
          _czyPSQL ? "[FRAGMENT_B]" : "");
      }

      if (ExecSQL_String(strsql, out strres, 0) != 0)
        strres = "[WYNIK_BLEDU]";
      Int32.TryParse(strres, out res);
      return res;
    }

    /// <summary>
    /// Doubles single quotes, so O'Neil becomes O''Neil inside a quoted SQL literal. Null stays
    /// null, which String.Format writes as empty text.
    /// </summary>
    private static string EscapujSqlTekst(string wartosc)
    {
      return wartosc?.Replace("'", "''");
    }
	#endregion

	/// <summary>
	/// Words go to ulica1 while its length plus the word stays under 30. The first word that does
	/// not fit switches filling to ulica2 for good, and later words that do not fit ulica2 are
	/// dropped. For example, with ulica1 at 25 characters, a 6-letter word gives 31, so it moves to
	/// ulica2. Each kept word carries a trailing space.
	/// </summary>
	public static void SplitUlica(String nazwaUl, out String ulica1, out String ulica2)
    {
        int wypelnianie;
        String aktslowo;
        String[] slowa;

        ulica1 = String.Empty;
        ulica2 = String.Empty;
        wypelnianie = 1;
        //dziel ulice
        slowa = nazwaUl.Split(' ');
        for (int i = 0; i < slowa.Length; i++)
        {
            aktslowo = slowa[i];
            if ((ulica1.Length + aktslowo.Length) < 30 && wypelnianie == 1)
                ulica1 += aktslowo + " ";
            else
            {
                wypelnianie = 2;
                if ((ulica2.Length + aktslowo.Length) < 30)
                    ulica2 += aktslowo + " ";
            }

        }
    }

    /// <summary>
    /// Works like SplitUlica with limits of 50, 50 and 250, but a word that fits neither nazwa1 nor
    /// nazwa2 jumps straight to nazwa3. After that, nazwa2 is never filled again, and words that
    /// fit no line are dropped.
    /// </summary>
    public static void SplitNazwa(String nazwa, out String nazwa1, out String nazwa2, out String nazwa3)
    {
        int wypelnianie;
        String aktslowo;
        String[] slowa;
        nazwa1 = String.Empty;
        nazwa2 = String.Empty;
        nazwa3 = String.Empty;
        wypelnianie = 1;
        if (nazwa == null)
            return;
        //dziel nazwe
        slowa = nazwa.Split(' ');
        for (int i = 0; i < slowa.Length; i++)
        {
            aktslowo = slowa[i];
            if ((nazwa1.Length + aktslowo.Length) < 50 && wypelnianie == 1)
                nazwa1 += aktslowo + " ";
            else
            if ((nazwa2.Length + aktslowo.Length) < 50 && wypelnianie <= 2)
            {
                wypelnianie = 2;
                nazwa2 += aktslowo + " ";
            }
            else
            {
                if ((nazwa3.Length + aktslowo.Length) < 250)
                {
                    wypelnianie = 3;
                    nazwa3 += aktslowo + " ";
                }
            }

        }
    }
  }
}
