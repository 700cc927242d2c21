/*
 * Resolves a scanned invoice line (ProductItem) to an ERP product number on a document position.
 * It tries the EAN first, then the product code, then the name, each through a chain of SQL
 * lookups where 0 means no match. When nothing matches, it can create a new product through the
 * native ERP API, then open and close that product in two calls. Every lookup builds SQL text with
 * single quotes doubled by ZabezpieczTekst. Each lookup switches between TOP 1 with ascending
 * order and DISTINCT with descending order on _czyPSQL. Results and failures are reported through
 * ObsluzBlad or ObsluzBladAPI.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Comarch.OCR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Drawing.Imaging;
using cdn_api;
using System.Security.AccessControl;
using System.Reflection.Emit;

namespace OCRXL
{
    public partial class OCRXL : IOCRXL
    {
        /// <summary>
        /// Sets pozycja.TwrNumer from the first source that gives a non-zero number, in the order
        /// EAN, ProductCode, Name. Each lookup overwrites TwrNumer, so after a failed try it holds
        /// 0.
        /// </summary>
        private void UzupelnijDanePodstawowe(XLDokumentNagInfo_20220 naglowek, XLDokumentElemInfo_20220 pozycja, ProductItem towar)
        {
            if (!string.IsNullOrWhiteSpace(towar.EAN))
            {
                pozycja.TwrNumer = ZnajdzTowarWgKodu(towar.EAN, naglowek.KntNumer);
                if (pozycja.TwrNumer != 0)
                    return;
            }
            if (!string.IsNullOrWhiteSpace(towar.ProductCode))
            {
                pozycja.TwrNumer = ZnajdzTowarWgKodu(towar.ProductCode, naglowek.KntNumer);
                if (pozycja.TwrNumer != 0)
                    return;
            }
            if (!string.IsNullOrWhiteSpace(towar.Name))
            {
                pozycja.TwrNumer = CheckIfProductStartWithGivenNamesByPart(towar.Name, naglowek.KntNumer);
            }
            else if (string.IsNullOrWhiteSpace(towar.EAN) && string.IsNullOrWhiteSpace(towar.ProductCode))
            {
                // Reached only when the name, the code and the EAN are all blank. The position
                // keeps whatever TwrNumer it had, and no product is created.
                ObsluzBlad(3, Tlumacz("Nie udało się rozpoznać towaru - pozycja nie ma nazwy, kodu ani EAN"), "");
                return;
            }
            // Example: an EAN with no match and a blank name leave TwrNumer at 0 from the EAN
            // lookup, so creation is attempted below.
            if (pozycja.TwrNumer != 0)
                return;
            pozycja.TwrNumer = WpisPozycjiNaLiscie(towar);
        }
        /// <summary>
        /// Tries, in order, a code tied to this client or shared by all clients, then the symbol
        /// with no client filter, then the EAN identifier column. It returns the first non-zero
        /// number, or 0.
        /// </summary>
        private int ZnajdzTowarWgKodu(string kod, int kntNumer)
        {
            int NrTowaru = TowarWgKoduKontrahenta(kod, kntNumer);
            if (NrTowaru != 0)
                return NrTowaru;
            NrTowaru = TowarWgIndeksu(kod);
            if (NrTowaru == 0)
                NrTowaru = TowarWgEAN(kod);
            return NrTowaru;
        }
        /// <summary>
        /// Tries an exact entry in the substitute-name table, then the name used as a client code,
        /// then a prefix match on the product name.
        /// </summary>
        private int CheckIfProductStartWithGivenNamesByPart(string nazwa, int kntNumer)
        {
            int NrTowaru = TowarWgNazwyZamiast(nazwa, kntNumer);
            if (NrTowaru != 0)
                return NrTowaru;
            NrTowaru = TowarWgKoduKontrahenta(nazwa, kntNumer);
            if (NrTowaru != 0)
                return NrTowaru;
            return TowarWgPoczatkuNazwy(nazwa);
        }
        /// <summary>
        /// Doubles single quotes so the text can sit inside a quoted SQL literal; null becomes
        /// empty. Example: O'Brien becomes O''Brien.
        /// </summary>
        private static string ZabezpieczTekst(string tekst)
        {
            return (tekst ?? "").Replace("'", "''");
        }
        private int TowarWgKoduKontrahenta(string kod, int kntNumer)
        {
            int NrTowaru;
            string txt;
            // Client code (Kh_Id = kntNumer) or shared code (Kh_Id NULL) both match. With _czyPSQL set,
            // the lowest Tw_Numer is not picked: DISTINCT with descending order comes back
            // instead.
            string zapytanie = string.Format("SELECT {0}{1}Tw_Numer FROM cdn.TwrKod WHERE Tw_Symbol = '{2}' AND (Kh_Id IS NULL OR Kh_Id = {3}){4}",
                _czyPSQL ? "" : "TOP 1 ",
                _czyPSQL ? "DISTINCT " : "",
                ZabezpieczTekst(kod),
                kntNumer,
                _czyPSQL ? " ORDER BY 1 DESC" : " ORDER BY 1");
            // A non-zero result from ExecSQL_String is treated as "no product": the text is forced to
            // "0" so the caller moves on to the next lookup instead of failing.
            if (ExecSQL_String(zapytanie, out txt, 0) != 0)
                txt = "0";
            // Text that does not parse as a number, such as empty text, leaves NrTowaru at 0, the
            // shared no-match value.
            int.TryParse(txt, out NrTowaru);
            return NrTowaru;
        }
        private int TowarWgIndeksu(string kod)
        {
            int NrTowaru;
            string txt;
            // Same table and column as the client-code lookup, but without the client condition,
            // so a code assigned to any client matches.
            string zapytanie = string.Format("SELECT {0}{1}Tw_Numer FROM cdn.TwrKod WHERE Tw_Symbol = '{2}'{3}",
                _czyPSQL ? "" : "TOP 1 ",
                _czyPSQL ? "DISTINCT " : "",
                ZabezpieczTekst(kod),
                _czyPSQL ? " ORDER BY 1 DESC" : " ORDER BY 1");
            if (ExecSQL_String(zapytanie, out txt, 0) != 0)
                txt = "0";
            int.TryParse(txt, out NrTowaru);
            return NrTowaru;
        }
        private int TowarWgEAN(string ean)
        {
            int NrTowaru;
            string txt;
            // The Tw_IdentNumer <> '' condition keeps rows with an empty identifier out of the
            // result.
            string zapytanie = string.Format("SELECT {0}{1}Tw_Numer FROM cdn.TwrKod WHERE Tw_IdentNumer = '{2}' AND Tw_IdentNumer <> ''{3}",
                _czyPSQL ? "" : "TOP 1 ",
                _czyPSQL ? "DISTINCT " : "",
                ZabezpieczTekst(ean),
                _czyPSQL ? " ORDER BY 1 DESC" : " ORDER BY 1");
            if (ExecSQL_String(zapytanie, out txt, 0) != 0)
                txt = "0";
            int.TryParse(txt, out NrTowaru);
            return NrTowaru;
        }
        private int TowarWgPoczatkuNazwy(string nazwa)
        {
            int NrTowaru;
            string txt;
            // The name is used as a LIKE prefix, and only quotes are escaped, so % or _ inside the
            // name act as wildcards.
            string zapytanie = string.Format("SELECT {0}{1}TW_Numer FROM CDN.TwrTyp WHERE Tw_Nazwa LIKE '{2}%'{3}",
                _czyPSQL ? "" : "TOP 1 ",
                _czyPSQL ? "DISTINCT " : "",
                ZabezpieczTekst(nazwa),
                _czyPSQL ? " ORDER BY 1 DESC" : " ORDER BY 1");
            if (ExecSQL_String(zapytanie, out txt, 0) != 0)
                txt = "0";
            int.TryParse(txt, out NrTowaru);
            return NrTowaru;
        }
        private int TowarWgNazwyZamiast(string nazwa, int kntNumer)
        {
            int NrTowaru;
            string txt;
            // Exact match on the substitute name, limited to this client or to entries with no
            // client.
            string zapytanie = string.Format("SELECT {0}{1}TW_Numer FROM cdn.TwrZamiast WHERE TwZNazwa = '{2}' AND (TwZKntNumer IS NULL OR TwZKntNumer = {3}){4}",
                _czyPSQL ? "" : "TOP 1 ",
                _czyPSQL ? "DISTINCT " : "",
                ZabezpieczTekst(nazwa),
                kntNumer,
                _czyPSQL ? " ORDER BY 1 DESC" : " ORDER BY 1");
            if (ExecSQL_String(zapytanie, out txt, 0) != 0)
                txt = "0";
            int.TryParse(txt, out NrTowaru);
            return NrTowaru;
        }
        private int WpisPozycjiNaLiscie(ProductItem towar)
        {
            int numerTowaru;
            // The label used in messages is the first non-blank of Name, ProductCode, EAN, or
            // empty if all are blank.
            string nazwa = new string[3] { towar.Name, towar.ProductCode, towar.EAN }.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? "";
            // Creation runs only when the setting equals exactly 1; null or any other value
            // reports the skip and returns 0.
            if (!AddUnrecognizedProduct.HasValue || AddUnrecognizedProduct.GetValueOrDefault() != 1)
            {
                ObsluzBlad(3, string.Format(Tlumacz("Dodawanie nierozpoznanych towarów jest wyłączone - nie dodano towaru {0}"), nazwa), "");
                return 0;
            }
            numerTowaru = WpiszTowar(towar);
            if (numerTowaru == 0)
                ObsluzBlad(3, string.Format(Tlumacz("Nie udało sie dodać towaru {0} do tabeli"), nazwa), "");
            else
                ObsluzBlad(3, string.Format(Tlumacz("Udało się dodać towar {0} do tabeli"), nazwa), "");
            return numerTowaru;
        }
        /// <summary>
        /// Returns the new product's GIDNumer, or 0 when the create call fails or no API delegate
        /// is set.
        /// </summary>
        private int WpiszTowar(ProductItem towar)
        {
            int wartoscZFunkcji = 0, IloscElementow = 0, handleTowaru = 0;
            XLTowarInfo_20220 xLDodajNowyTowar = new XLTowarInfo_20220();
            PrzypiszWartosciTowaru(xLDodajNowyTowar, towar);
            // The struct is copied into unmanaged memory for the native call and copied back
            // afterwards. Both buffers are freed before the result code is checked.
            IntPtr ptrDodajNowyTowar = Marshal.AllocHGlobal(Marshal.SizeOf(xLDodajNowyTowar)), ptrZamkniecia, ptrIloscElementow;
            ptrIloscElementow = Marshal.AllocHGlobal(0);
            Marshal.StructureToPtr(xLDodajNowyTowar, ptrDodajNowyTowar, false);
            // Starting at -1 makes a missing _wnetrzeAPI count as a failed call, which is reported
            // with level 4.
            wartoscZFunkcji = -1;
            if (_wnetrzeAPI != null)
                wartoscZFunkcji = _wnetrzeAPI(_adresERP, FunkcjeAPI.NowyTowar, ptrDodajNowyTowar, ptrIloscElementow, ref IloscElementow);
            // Copying the struct back makes the GIDNumer assigned by the API readable.
            Marshal.PtrToStructure(ptrDodajNowyTowar, xLDodajNowyTowar);
            Marshal.FreeHGlobal(ptrDodajNowyTowar);
            Marshal.FreeHGlobal(ptrIloscElementow);
            if (wartoscZFunkcji != 0)
            {
                ObsluzBladAPI(4, wartoscZFunkcji, FunkcjeAPI.NowyTowar, "");
                return handleTowaru;
            }
            // This number is returned even if the closing call below fails; that failure is
            // reported only, at level 3.
            handleTowaru = xLDodajNowyTowar.GIDNumer;
            XLZamkniecieTowaruInfo_20220 praid = new XLZamkniecieTowaruInfo_20220();
            praid.Wersja = cdn_api.cdn_api.XL_APIVER;
            ptrZamkniecia = Marshal.AllocHGlobal(Marshal.SizeOf(praid));
            ptrIloscElementow = Marshal.AllocHGlobal(0);
            Marshal.StructureToPtr(praid, ptrZamkniecia, false);
            wartoscZFunkcji = -1;
            if (_wnetrzeAPI != null)
                wartoscZFunkcji = _wnetrzeAPI(_adresERP, FunkcjeAPI.ZamknijTowar, ptrZamkniecia, ptrIloscElementow, ref IloscElementow);
            Marshal.PtrToStructure(ptrZamkniecia, praid);
            Marshal.FreeHGlobal(ptrZamkniecia);
            Marshal.FreeHGlobal(ptrIloscElementow);
            if (wartoscZFunkcji != 0)
                ObsluzBladAPI(3, wartoscZFunkcji, FunkcjeAPI.ZamknijTowar, "");
            return handleTowaru;
        }
        /// <summary>
        /// Kod prefers EAN, then code, then name, while Nazwa prefers name, then EAN, then code.
        /// Example: EAN "5901234", code "AB-1", name blank gives Kod "5901234" and Nazwa "5901234".
        /// </summary>
        private void PrzypiszWartosciTowaru(XLTowarInfo_20220 towarInfo, ProductItem towar)
        {
            towarInfo.Wersja = cdn_api.cdn_api.XL_APIVER;
            towarInfo.TwGTyp = -16;
            towarInfo.TwGNumer = NumberGrpWhichToAddUnrecognizedProduct.Value;
            towarInfo.Kod = new string[3] { towar.EAN, towar.ProductCode, towar.Name }.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? "";
            towarInfo.Nazwa = new string[3] { towar.Name, towar.EAN, towar.ProductCode }.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? "";
            UstawJednostkeMiary(towarInfo, towar);
            WstawTowarZPozycji(towarInfo, towar);
            if (string.IsNullOrWhiteSpace(towar.EAN))
                return;
            // An EAN longer than 40 characters is not copied into the EAN field, though it may
            // already be the Kod.
            if (towar.EAN.Length <= 40)
                towarInfo.EAN = towar.EAN;
        }

        /// <summary>
        /// Uses the unit as given if that unit exists; otherwise it tries the unit with a dot
        /// appended. Example: "szt" not found but "szt." found gives Jm "szt.". If neither exists,
        /// Jm is left as it was.
        /// </summary>
        private void UstawJednostkeMiary(XLTowarInfo_20220 towarInfo, ProductItem towar)
        {
            if (towar.Unit == null)
                return;
            if (CzyIstniejeJednostka(towar.Unit))
            {
                towarInfo.Jm = towar.Unit;
                return;
            }
            if (!towar.Unit.EndsWith(".") && CzyIstniejeJednostka(towar.Unit + "."))
            {
                towarInfo.Jm = towar.Unit + ".";
            }
        }
    }
}
