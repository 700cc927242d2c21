using Comarch.OCR.Model;
using cdn_api;
using System;
using System.Runtime.InteropServices;

namespace OCRXL
{
    /// <summary>
    /// The values are implicit, so OldVersion is 0, Ok is 1 and TechnicalBreak is 5. Inserting or
    /// reordering members changes these numbers.
    /// </summary>
    public enum OcrResponseCode
    {
        OldVersion,
        Ok,
        PartialRecognized,
        NotRecognized,
        NotImplementedYet,
        TechnicalBreak
    }

    [ComVisible(false)]
    public enum FunkcjeAPI
    {
        Inna = 0,
        /// <summary>
        /// The login and logout codes are negative, so they never clash with the positive numbers
        /// of document, contractor, address and item operations.
        /// </summary>
        XLLogin = -1,
        XLLogout = -2,
        NowyDokument = 1,
        DodajPozycje = 2,
        DodajVat = 5,
        DodajPlatnosc = 6,
        ZamknijDokument = 7,
        NowyKontrahent = 12,
        ZamknijKontrahent = 13,
        NowyAdres = 14,
        ZmienAdres = 15,
        ZamknijAdres = 16,
        NowyTowar = 26,
        ZamknijTowar = 28,
        ModyfikujVat = 52,
        NowyRachunek = 169
    }

    [ComVisible(false)]
    public enum VATElement
    {
        KodStawki,
        Zrodlowa
    }

    [ComVisible(false)]
    public enum KonfigNumer
    {
        /// <summary>
        /// These explicit numbers are fixed setting identifiers. Keep them when renaming the
        /// members.
        /// </summary>
        NumerGrupyTowarow = 9854,
        DodawajKartyTowarow = 9853
    }

    public enum VATStatus
    {
        Opodatkowana,
        Zwolniona,
        NiePodlega
    }

    /// <summary>
    /// The interface is IUnknown-only, so clients bind through the vtable. Member order and each
    /// signature, including _CentrumOperatora after the out parameter, must stay as they are.
    /// </summary>
    [Guid("505b8fe4-3d68-4e8c-8fe7-96316ea68ce5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IOCRXL
    {
        void CzyZainstalowano(out int Wynik);

        void RozpoznajDokument(string _SciezkaDoPlikuDokumentu, string _PlikWynikowy, string _NIP, string _Rejestr, bool _czyZPozycjami, bool _CzyPSQL, bool _CzyAvista, out int Wynik, int _CentrumOperatora);

        /// <summary>
        ///     Metoda służąca do podpinania zewnętrznego callbacka
        ///     którym se będziemy wymieniali komunikaty z asystentem
        ///     jak i ogólnie z apką.
        /// </summary>
        void UstawCallbackDlaKomunikatow(int _SelfAddr, int _ProcAddr, out int Wynik);

        /// <summary>
        ///     Metoda służąca do podpinania zewnętrznego callbacka
        ///     którym se będziemy wymieniali zalaczniki z asystentem
        ///     jak i ogólnie z apką.
        /// </summary>
        void UstawCallbackDlaZalacznikow(int _SelfAddr, int _ProcAddr, out int Wynik);

        /// <summary>
        ///     Metoda służąca do podpinania zewnętrznego callbacka
        ///     którym se będziemy wymieniali informacją skąd nastąpi import dokumentów do centrum operatora
        /// </summary>
        void UstawCallbackDlaAPI(int _SelfAddr, int _ProcAddr, out int Wynik);

        void SprawdzIloscStron(string _NrKlucza, bool _CzyTylkoInfoOIlosci, out int Wynik);
    }

}
