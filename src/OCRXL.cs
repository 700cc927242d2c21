/*
 * Exposes a COM-visible bridge that takes invoices recognized from a document file and records
 * them in the ERP system through its native API callbacks and direct SQL. RozpoznajDokument stores
 * the call's parameters in instance fields, gets the invoices through GetInvoices and hands them
 * to ObrobDane. ObrobDane logs in once, then, for each invoice, resolves the currency, finds or
 * creates the seller, adds a bank account and creates the document, and logs out at the end.
 * Native structures are copied to unmanaged memory for each API call and copied back so that
 * numbers the API assigns can be read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using cdn_api;
using Comarch.OCR.Model;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace OCRXL;

[ProgId("OCRXL.2022.0")]
[ClassInterface(ClassInterfaceType.None)]
[ComVisible(true)]
[ComDefaultInterface(typeof(IOCRXL))]
[Guid("9c9b66ce-85ad-4668-913c-e1d4cd972ad9")]
public partial class OCRXL : IOCRXL
{
	public const string E_CLARION_START_DATE = "1800-12-28";

	/// <summary>
	/// Kept so the constructor can attach the assembly-resolve handler to the domain this object
	/// was created in.
	/// </summary>
	private readonly AppDomain _appDomain;

	private bool _czyPSQL;

	private bool _czyAvista;

	private bool _czyWzorcowy;

	private bool _czyZPozycjami;

	private string _sciezkaDoPlikuDokumentu;

	private string _katalogWynikowy;

	private string _nrKlienta;

	private string _plikWynikowy;

	private string _rejestr;

	private string _odpowiedz;

	private XLCallbackKomunikaty _wnetrzeKomunikatow;

	private XLCallbackZalaczniki _wnetrzeZalacznikow;

	private XLCallbackAPI _wnetrzeAPI;

	private int _adresERP;

	private int _idSesjiXL;

	private int _centrumOperatora;

	private int _walutaId;

	private int _wynik;

	private int _iloscPojedynczychStron;

	private VATStatus _stawkaUproszczoneRozAvista;

	private static string _nazwaModulu = "";

	/// <summary>
	/// Code page 852, used as this class's Polish text encoding.
	/// </summary>
	private static Encoding _kodowaniePolskie = Encoding.GetEncoding(852);

	private static CultureInfo _kulturaAngielska = CultureInfo.GetCultureInfo("en");

	/// <summary>
	/// Maps a recognized VAT status to the numeric code the constructor assigns: taxable 1, exempt
	/// 0, not subject 2.
	/// </summary>
	private Dictionary<VATStatus, int> _slownikStawekVAT;

	private int? _dodawajKartyTowarow;

	private int? _numerGrupyTowarow;

	/// <summary>
	/// Runs a SQL query and returns the result as a string through the out BSTR; every call in this
	/// part passes 0 as the last byte.
	/// </summary>
	[DllImport("cdn_tool.dll", CharSet = CharSet.Ansi)]
	private static extern int ExecSQL_String([MarshalAs(UnmanagedType.BStr)] string PZapytanie, [MarshalAs(UnmanagedType.BStr)] out string PWynik, byte Desc);

	[DllImport("cdn_proc.dll", CharSet = CharSet.Ansi)]
	private static extern int DANEBINARNEWSTAWC(int PId, int PWartoscOd, int PWartoscDo, [MarshalAs(UnmanagedType.BStr)] string PGDNumerOd, [MarshalAs(UnmanagedType.BStr)] string PGDNumerDo, [MarshalAs(UnmanagedType.BStr)] string PPlik);

	[DllImport("CDNCMN32.dll", CharSet = CharSet.Ansi)]
	internal static extern IntPtr TlumaczPrzezXL(IntPtr PZmienna);

	public OCRXL()
	{
		ZOdbudujPath();
		_appDomain = AppDomain.CurrentDomain;
		_czyWzorcowy = true;
		_slownikStawekVAT = new Dictionary<VATStatus, int>
		{
			{
				VATStatus.Opodatkowana,
				1
			},
			{
				VATStatus.Zwolniona,
				0
			},
			{
				VATStatus.NiePodlega,
				2
			}
		};
		// Lets referenced libraries load from this assembly's own folder when the host process
		// cannot find them, for example under a COM host whose working folder differs.
		_appDomain.AssemblyResolve += ZWyszukajSciezkeDoBibliotek;
	}

	/// <summary>
	/// Takes the simple name before the first comma of the requested name, for example
	/// "Newtonsoft.Json, Version=..." becomes "Newtonsoft.Json". It loads "&lt;name&gt;.dll" from
	/// this assembly's folder only when that name is among this assembly's references. Satellite
	/// ".resources" requests are cleared to an empty name, so they get no match and the method
	/// returns null, which leaves resolution to the runtime.
	/// </summary>
	[ComVisible(false)]
	private Assembly ZWyszukajSciezkeDoBibliotek(object o, ResolveEventArgs s)
	{
		Assembly result = null;
		string sciezka = "";
		string nazwa = "";
		string katalog = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		if (s.Name.IndexOf(",") < 0)
		{
			nazwa = s.Name;
		}
		else
		{
			nazwa = s.Name.Substring(0, s.Name.IndexOf(","));
		}
		if (nazwa.Contains(".resources"))
		{
			nazwa = "";
		}
		AssemblyName[] referencedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
		int num = 0;
		while (num < referencedAssemblies.Length)
		{
			AssemblyName assemblyName = referencedAssemblies[num];
			if (assemblyName.FullName.Substring(0, assemblyName.FullName.IndexOf(",")) == nazwa)
			{
				sciezka = Path.Combine(katalog, nazwa + ".dll");
				break;
			}
			checked
			{
				num++;
			}
		}
		if (sciezka != "")
		{
			result = Assembly.LoadFrom(sciezka);
		}
		return result;
	}

	/// <summary>
	/// Checks the 32-bit view of the registry before the native one and returns "" when neither key
	/// exists. Otherwise it returns the InstallPath value of the first subkey only, which is null
	/// when that subkey has no such value or when there are no subkeys.
	/// </summary>
	[ComVisible(false)]
	public string OCRInstalledPath()
	{
		RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\ZENDABEX\\THOR2");
		if (registryKey == null)
		{
			registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ZENDABEX\\THOR2");
		}
		if (registryKey == null)
		{
			return "";
		}
		using (registryKey)
		{
			return registryKey.GetSubKeyNames().Select((string x) => registryKey.OpenSubKey(x)).Select((RegistryKey x) => { using (x) return x.GetValue("InstallPath") as string; })
				.FirstOrDefault();
		}
	}

	public void CzyZainstalowano(out int Wynik)
	{
		// Reports 1 while the flag is true, which is how the constructor leaves it.
		Wynik = (_czyWzorcowy ? 1 : 0);
	}

	/// <summary>
	/// Wynik is 0 on success; nonzero values from GetInvoices stop the run before any ERP login,
	/// and any exception is reported with level 4 and turns into 1.
	/// </summary>
	public void RozpoznajDokument(string _SciezkaDoPlikuDokumentu, string _PlikWynikowy, string _NrKlienta, string _Rejestr, bool _CzyZPozycjami, bool _CzyPSQL, bool _CzyAvista, out int Wynik, int _CentrumOperatora)
	{
		try
		{
			_czyPSQL = _CzyPSQL;
			_czyAvista = _CzyAvista;
			_sciezkaDoPlikuDokumentu = _SciezkaDoPlikuDokumentu;
			// The output path is split, so "C:\out\wynik.txt" gives the folder "C:\out" and the
			// file name "wynik.txt".
			_katalogWynikowy = Path.GetDirectoryName(_PlikWynikowy);
			_plikWynikowy = Path.GetFileName(_PlikWynikowy);
			_nrKlienta = _NrKlienta;
			_rejestr = _Rejestr;
			_centrumOperatora = _CentrumOperatora;
			_czyZPozycjami = _CzyZPozycjami;
			List<Invoice> list = new List<Invoice>();
			Wynik = GetInvoices(ref list);
			if (Wynik != 0)
			{
				return;
			}
			ObrobDane(list, _CzyZPozycjami);
		}
		catch (Exception ex)
		{
			ObsluzBlad(4, Tlumacz("BladOCRXL") + ex.ToString(), "");
			Wynik = 1;
		}
	}

	public void SprawdzIloscStron(string _NrKlucza, bool _CzyTylkoInfoOIlosci, out int Wynik)
	{
		_nrKlienta = _NrKlucza;
		Wynik = CheckLicense(_CzyTylkoInfoOIlosci);
	}

	/// <summary>
	/// When login fails, the error is reported and the method returns without entering the try
	/// block, so no logout is attempted.
	/// </summary>
	private void ObrobDane(List<Invoice> listaFaktur, bool czy_pozycje)
	{
		int wynikXL = Zaloguj();
		if (wynikXL != 0)
		{
			ObsluzBladAPI(4, wynikXL, FunkcjeAPI.Inna, "Logowanie");
			return;
		}
		try
		{
			foreach (Invoice item in listaFaktur)
			{
				if (item == null)
				{
					continue;
				}
				// A correction invoice cannot be imported with line items; it is reported and
				// skipped, while the remaining invoices are still processed.
				if (czy_pozycje && item.RecognizedElements.IsCorrection)
				{
					ObsluzBlad(3, string.Format(Tlumacz("Korekta dla {0} z pozycjami nie obsługiwana przez OCR"), item.RecognizedElements?.DocumentNumber), "");
					continue;
				}
				if (!string.IsNullOrEmpty(item?.RecognizedElements?.Currency))
				{
					// An invoice without a currency keeps the currency id of the previous invoice,
					// or 0 before the first one, which makes the next check skip it.
					_walutaId = ZWalutaId(item.RecognizedElements.Currency);
				}
				if (_walutaId <= 0)
				{
					ObsluzBlad(3, string.Format(Tlumacz("Waluta {0} dla {1} nie istnieje w systemie"), item.RecognizedElements?.Currency, item.RecognizedElements?.DocumentNumber), "");
					continue;
				}
				_ = ExecSQL_String("select XLG_Id from CDN.XLGary where XLG_Symbol like '#IMP_OCR%'", out _odpowiedz, 0);
				int gidKontrahenta = ZDodajNowyKontrahent(item?.SellerContractor, item?.RecognizedElements?.PaymentForm);
				if (gidKontrahenta != 0)
				{
					DodajKontrahenta(item?.SellerContractor, gidKontrahenta);
				}
				int numerNaglowkaBankowego = 0;
				if (!string.IsNullOrEmpty(item?.RecognizedElements?.BankAccountNumber))
				{
					// Runs only when an account number was recognized; otherwise 0 is passed to
					// NowyDokument as the bank header number.
					numerNaglowkaBankowego = DodajRachunekBankowy(item?.RecognizedElements, gidKontrahenta);
				}
				// The third argument tells NowyDokument whether this call handles more than one
				// invoice.
				NowyDokument(item, numerNaglowkaBankowego, listaFaktur.Count > 1, czy_pozycje);
			}
		}
		finally
		{
			// Logout runs once after the loop, even when single invoices were skipped or one failed.
			wynikXL = cdn_api.cdn_api.XLLogout(_idSesjiXL);
			if (wynikXL != 0)
			{
				ObsluzBladAPI(4, wynikXL, FunkcjeAPI.Inna, "Wylogowanie");
			}
		}
	}

	/// <summary>
	/// Single quotes are doubled before the symbol goes into the query. An empty or non-numeric
	/// result fails to parse and gives 0, which ObrobDane treats as an unknown currency.
	/// </summary>
	private int ZWalutaId(string walutaSymbol)
	{
		ExecSQL_String("select case when XWL_Id IS NULL then 0 else XWL_Id end from CDN.XW_Lista where XWL_KodMySys = '" + walutaSymbol?.Replace("'", "''") + "' and XWL_PodmiotId = 0", out var PWynik, 0);
		_ = int.TryParse(PWynik, out var result);
		return result;
	}

	private int ZDodajNowyKontrahent(Contractor kontrahent, string formaPlatnosci)
	{
		int result = 0;
		int wynik = 0;
		int uchwyt = 0;
		if (kontrahent == null)
		{
			return 0;
		}
		// Looks for an existing party by tax number under type 864 first, then 896. Any match is
		// returned as is and nothing new is created.
		result = ZnajdzKontrahenta(kontrahent.Tin, 864);
		if (result == 0)
		{
			result = ZnajdzKontrahenta(kontrahent.Tin, 896);
		}
		if (result != 0)
		{
			return result;
		}
		// With no existing match and no company name, 0 is returned and the invoice carries on
		// without a seller.
		if (string.IsNullOrWhiteSpace(kontrahent.CompanyName))
		{
			return result;
		}
		uchwyt = 0;
		XLKontrahentInfo_20220 xLKontrahentInfo_ = new XLKontrahentInfo_20220();
		xLKontrahentInfo_.Wersja = cdn_api.cdn_api.XL_APIVER;
		xLKontrahentInfo_.NipE = kontrahent.Tin;
		// The tax number also serves as the short name of the new party.
		xLKontrahentInfo_.Akronim = xLKontrahentInfo_.NipE;
		xLKontrahentInfo_.KodP = kontrahent.PostCode;
		xLKontrahentInfo_.Miasto = kontrahent.City;
		string kodPocztowy = "";
		if (!string.IsNullOrWhiteSpace(kontrahent.PostCode))
		{
			kodPocztowy = ", " + kontrahent.PostCode;
		}
		string miasto = "";
		if (!string.IsNullOrWhiteSpace(kontrahent.City))
		{
			miasto = ", " + kontrahent.City;
		}
		string adres = string.Concat(kontrahent.Street, " ", kontrahent.StreetNumber);
		// When a postal code is known, ", <postcode>" in the address is swapped for ", <city>".
		// For example, street "Polna" with number "3, 31-000", postcode "31-000" and city "Kraków"
		// gives "Polna 3, Kraków" before SplitUlica divides it.
		SplitUlica(string.IsNullOrEmpty(kodPocztowy) ? adres : adres.Replace(kodPocztowy, miasto), out var Ulica, out var Nr_Domu);
		xLKontrahentInfo_.Ulica = Ulica;
		xLKontrahentInfo_.Adres = Nr_Domu;
		SplitNazwa(kontrahent.CompanyName, out var Nazwa, out var Nazwa_1, out var Nazwa_2);
		xLKontrahentInfo_.Nazwa1 = Nazwa;
		xLKontrahentInfo_.Nazwa2 = Nazwa_1;
		xLKontrahentInfo_.Nazwa3 = Nazwa_2;
		xLKontrahentInfo_.Wojewodztwo = kontrahent.Voivodeship?.ToLower();
		xLKontrahentInfo_.Rodzaj = 8;
		xLKontrahentInfo_.ExpoKraj = 1;
		xLKontrahentInfo_.Tryb = 2;
		xLKontrahentInfo_.Typ = 8;
		int.TryParse(UstalFormePlatnosci(formaPlatnosci), out xLKontrahentInfo_.FormaPlZak);
		xLKontrahentInfo_.PlatnikVat = ((kontrahent != null && kontrahent.ActiveVatTaxpayer) ? 1 : 0);
		IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(xLKontrahentInfo_));
		IntPtr intPtr2 = Marshal.AllocHGlobal(0);
		Marshal.StructureToPtr(xLKontrahentInfo_, intPtr, fDeleteOld: false);
		// Starts at -1 so that a missing API callback is reported as a failure.
		wynik = -1;
		if (_wnetrzeAPI != null)
		{
			wynik = _wnetrzeAPI(_adresERP, FunkcjeAPI.NowyKontrahent, intPtr, intPtr2, ref uchwyt);
		}
		// Copying back is needed to read the GIDNumer the API filled in.
		Marshal.PtrToStructure(intPtr, xLKontrahentInfo_);
		Marshal.FreeHGlobal(intPtr);
		Marshal.FreeHGlobal(intPtr2);
		if (wynik != 0)
		{
			ObsluzBladAPI(3, wynik, FunkcjeAPI.NowyKontrahent, "");
			// Still 0 here, since creation failed.
			return result;
		}
		result = xLKontrahentInfo_.GIDNumer;
		XLZamkniecieKontrahentaInfo_20220 xLZamkniecieKontrahentaInfo_ = new XLZamkniecieKontrahentaInfo_20220();
		xLZamkniecieKontrahentaInfo_.Wersja = cdn_api.cdn_api.XL_APIVER;
		// The closing call names the new party by type 32 and the number just assigned.
		xLZamkniecieKontrahentaInfo_.GidTyp = 32;
		xLZamkniecieKontrahentaInfo_.GidNumer = xLKontrahentInfo_.GIDNumer;
		intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(xLZamkniecieKontrahentaInfo_));
		intPtr2 = Marshal.AllocHGlobal(0);
		Marshal.StructureToPtr(xLZamkniecieKontrahentaInfo_, intPtr, fDeleteOld: false);
		wynik = -1;
		if (_wnetrzeAPI != null)
		{
			wynik = _wnetrzeAPI(_adresERP, FunkcjeAPI.ZamknijKontrahent, intPtr, intPtr2, ref uchwyt);
		}
		Marshal.PtrToStructure(intPtr, xLZamkniecieKontrahentaInfo_);
		Marshal.FreeHGlobal(intPtr);
		Marshal.FreeHGlobal(intPtr2);
		// The new party's number is returned whether or not the closing call succeeds; only the
		// message differs.
		if (wynik == 0)
		{
			string nip = xLKontrahentInfo_.NipE?.Replace("-", "");
			ObsluzBlad(3, Tlumacz("Dodano kontrahenta ") + nip, "");
			return result;
		}
		ObsluzBladAPI(3, wynik, FunkcjeAPI.ZamknijKontrahent, "");
		return result;
	}
}
