// Stand-in for the ERP's API assembly cdn_api: the structures that OCRXL hands to the ERP's API
// callback, and the login, logout, error text and document number calls. It is not the ERP: a login
// opens a numbered session here and nothing else.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace cdn_api
{
    public static class cdn_api
    {
        public const int XL_APIVER = 20220;

        private static readonly HashSet<int> sesje = new HashSet<int>();

        private static int ostatniaSesja;

        public static int XLLogin(XLLoginInfo_20220 info, ref int sesja)
        {
            if (info == null || info.Wersja != XL_APIVER)
                return -1;
            lock (sesje)
            {
                sesja = ++ostatniaSesja;
                sesje.Add(sesja);
            }
            return 0;
        }

        public static int XLLogout(int sesja)
        {
            lock (sesje)
                return sesje.Remove(sesja) ? 0 : -1;
        }

        public static int XLOpisBledu(XLKomunikatInfo_20220 info)
        {
            info.OpisBledu = string.Format("Funkcja API {0} zwróciła kod {1}.", info.Funkcja, info.Blad);
            return 0;
        }

        public static int XLPobierzNumerDokumentu(XLNumerDokumentuInfo_20220 info)
        {
            if (info.GIDNumer == 0)
                return -1;
            info.NumerDokumentu = string.Format("{0}/{1}", info.GIDTyp, info.GIDNumer);
            return 0;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLDokumentNagInfo_20220
    {
        public int Wersja, Tryb, Typ, Avista, Data, DataSpr, Termin, Forma, KntNumer, KntTyp, OCR, AdrNumer, AdrTyp, AdPNumer, KnPNumer, KnPTyp, KursL, KursM, GIDTyp, GIDFirma, GIDNumer, GIDLp;
        [MarshalAs(UnmanagedType.LPStr)] public string DokumentObcy;
        [MarshalAs(UnmanagedType.LPStr)] public string Rejestr;
        [MarshalAs(UnmanagedType.LPStr)] public string Waluta;
        [MarshalAs(UnmanagedType.LPStr)] public string NB;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLDokumentElemInfo_20220
    {
        public int Wersja, TwrNumer, TwrReq, TwrTyp, FlagaVAT, StawkaPod, JmFormat, TypJm, PrzeliczL, PrzeliczM, Optymalizuj, Rownanie, WartoscOst;
        [MarshalAs(UnmanagedType.LPStr)] public string Cena;
        [MarshalAs(UnmanagedType.LPStr)] public string Ilosc;
        [MarshalAs(UnmanagedType.LPStr)] public string JmZ;
        [MarshalAs(UnmanagedType.LPStr)] public string TowarEAN;
        [MarshalAs(UnmanagedType.LPStr)] public string TowarKod;
        [MarshalAs(UnmanagedType.LPStr)] public string TowarNazwa;
        [MarshalAs(UnmanagedType.LPStr)] public string Vat;
        [MarshalAs(UnmanagedType.LPStr)] public string Waluta;
        [MarshalAs(UnmanagedType.LPStr)] public string Wartosc;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLTowarInfo_20220
    {
        public int Wersja, TwGTyp, TwGNumer, GIDNumer, FlagaVat, FlagaVatSpr;
        [MarshalAs(UnmanagedType.LPStr)] public string EAN;
        [MarshalAs(UnmanagedType.LPStr)] public string Kod;
        [MarshalAs(UnmanagedType.LPStr)] public string Nazwa;
        [MarshalAs(UnmanagedType.LPStr)] public string Jm;
        [MarshalAs(UnmanagedType.LPStr)] public string GrupaPod;
        [MarshalAs(UnmanagedType.LPStr)] public string GrupaPodSpr;
        [MarshalAs(UnmanagedType.LPStr)] public string StawkaPod;
        [MarshalAs(UnmanagedType.LPStr)] public string StawkaPodSpr;
        [MarshalAs(UnmanagedType.LPStr)] public string Zrodlowa;
        [MarshalAs(UnmanagedType.LPStr)] public string ZrodlowaSpr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLVatInfo_20220
    {
        public int Wersja, FlagaVat, StawkaPod, Zrodlowa, DeklMiesiac, DeklRok, Rozliczac, RozliczacP;
        [MarshalAs(UnmanagedType.LPStr)] public string Wartosc;
        [MarshalAs(UnmanagedType.LPStr)] public string WartoscVat;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLKontrahentInfo_20220
    {
        public int Wersja, Tryb, Typ, Rodzaj, ExpoKraj, FormaPlZak, PlatnikVat, GIDNumer;
        [MarshalAs(UnmanagedType.LPStr)] public string Akronim;
        [MarshalAs(UnmanagedType.LPStr)] public string NipE;
        [MarshalAs(UnmanagedType.LPStr)] public string KodP;
        [MarshalAs(UnmanagedType.LPStr)] public string Miasto;
        [MarshalAs(UnmanagedType.LPStr)] public string Ulica;
        [MarshalAs(UnmanagedType.LPStr)] public string Adres;
        [MarshalAs(UnmanagedType.LPStr)] public string Nazwa1;
        [MarshalAs(UnmanagedType.LPStr)] public string Nazwa2;
        [MarshalAs(UnmanagedType.LPStr)] public string Nazwa3;
        [MarshalAs(UnmanagedType.LPStr)] public string Wojewodztwo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLAdresInfo_20220
    {
        public int Wersja, Tryb, KntTyp, KntNumer, GIDNumer;
        [MarshalAs(UnmanagedType.LPStr)] public string NipE;
        [MarshalAs(UnmanagedType.LPStr)] public string KodP;
        [MarshalAs(UnmanagedType.LPStr)] public string Miasto;
        [MarshalAs(UnmanagedType.LPStr)] public string Ulica;
        [MarshalAs(UnmanagedType.LPStr)] public string Adres;
        [MarshalAs(UnmanagedType.LPStr)] public string Nazwa1;
        [MarshalAs(UnmanagedType.LPStr)] public string Nazwa2;
        [MarshalAs(UnmanagedType.LPStr)] public string Nazwa3;
        [MarshalAs(UnmanagedType.LPStr)] public string Wojewodztwo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLNowyRachunekInfo_20220
    {
        public int Wersja, Tryb, ObiTyp, ObiNumer, Domyslny, Id;
        [MarshalAs(UnmanagedType.LPStr)] public string NrRachunku;
        [MarshalAs(UnmanagedType.LPStr)] public string Waluta;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLPlatnoscInfo_20220
    {
        public int Wersja, Typ, Forma, Data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLNumerDokumentuInfo_20220
    {
        public int Wersja, GIDTyp, GIDFirma, GIDNumer, GIDLp;
        [MarshalAs(UnmanagedType.LPStr)] public string NumerDokumentu;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLKomunikatInfo_20220
    {
        public int Wersja, Funkcja, Blad;
        [MarshalAs(UnmanagedType.LPStr)] public string OpisBledu;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLLoginInfo_20220
    {
        public int Wersja, Winieta;
        [MarshalAs(UnmanagedType.LPStr)] public string ProgramID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLZamkniecieDokumentuInfo_20220
    {
        public int Wersja, Tryb, RkbID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLZamkniecieKontrahentaInfo_20220
    {
        public int Wersja, GidTyp, GidNumer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLZamkniecieAdresuInfo_20220
    {
        public int Wersja;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class XLZamkniecieTowaruInfo_20220
    {
        public int Wersja;
    }
}
