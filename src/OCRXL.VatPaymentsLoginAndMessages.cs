/*
 * Carries recognised document data into an ERP through its native API. It fills a product record's
 * VAT fields, writes or updates VAT register lines, and adds a payment entry. It also answers
 * lookups about units, payment forms and the VAT rate dictionary by running SQL through
 * ExecSQL_String, with fragments chosen by _czyPSQL. Each native call fills a versioned struct,
 * marshals it into unmanaged memory, calls _wnetrzeAPI with _adresERP and a FunkcjeAPI code,
 * copies the struct back and frees the buffers. A non-zero result goes to ObsluzBladAPI, which
 * reports through an optional message callback.
 */
using Comarch.OCR.Model;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace OCRXL
{
    public partial class OCRXL : IOCRXL
    {
        /// <summary>
        /// Copies a product's VAT rate into the product record, looking up both the rate code and
        /// the source value in the rate dictionary. The record is left unchanged when the rate is
        /// missing or no rate code matches.
        /// </summary>
        private void WstawTowarZPozycji(cdn_api.XLTowarInfo_20220 towarInfo, ProductItem product)
        {
            if (product.VatRate is null)
                return;

            // A positive rate is taxed. A zero rate falls back to the _stawkaUproszczoneRozAvista status.
            VATStatus VatStatus = product.VatRate.Value > 0 ? VATStatus.Opodatkowana : _stawkaUproszczoneRozAvista;

            string? GrupaPod;
            // A blank code means the dictionary has no entry for this rate and status. Returning
            // before any assignment keeps the record from being half filled.
            if (string.IsNullOrWhiteSpace(GrupaPod = KodStawki(product.VatRate.Value, VatStatus)))
                return;

            towarInfo.GrupaPod = GrupaPod;
            towarInfo.FlagaVat = _slownikStawekVAT[VatStatus];
            // The rate is stored as text in _kulturaAngielska, so 23.5 becomes "23.5" whatever the
            // machine culture is.
            towarInfo.StawkaPod = (product.VatRate.Value).ToString(_kulturaAngielska);
            towarInfo.Zrodlowa = Zrodlowa(product.VatRate.Value, VatStatus);
            // The check fields receive the same values as the main ones just assigned, so both
            // sets always agree.
            towarInfo.GrupaPodSpr = towarInfo.GrupaPod;
            towarInfo.FlagaVatSpr = towarInfo.FlagaVat;
            towarInfo.StawkaPodSpr = towarInfo.StawkaPod;
            towarInfo.ZrodlowaSpr = towarInfo.Zrodlowa;
        }

        /// <summary>
        /// Runs a query with the constant 144, the unit with single quotes doubled, and a fragment
        /// chosen by _czyPSQL. The result is true only when the text written to s equals the
        /// expected value. The query's return code is not consulted.
        /// </summary>
        private bool CzyIstniejeJednostka(string jednostka)
        {
            string s;
            ExecSQL_String(string.Format(
                MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(12188),
                144, jednostka?.Replace("'", "''"),
                _czyPSQL
                    ? MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9496)
                    : MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9490)), out s, 1);
            return s == MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(5298);
        }

        /// <summary>
        /// For each VAT position, builds an XLVatInfo record and searches the register of document
        /// IdDokumentu for a line with the same rate and flag. A found line goes through
        /// ModyfikujVat; otherwise DodajVat adds one, but only under _czyAvista. NumerWpisuVAT is
        /// passed by ref to every call.
        /// </summary>
        private void UtworzWpisVat(List<VatPosition> pozycje, int NumerWpisuVAT, int IdDokumentu, cdn_api.XLDokumentNagInfo_20220 dokumentnag)
        {
            foreach (VatPosition VatPosition in pozycje)
            {
                // A position is written only under _czyAvista without _czyZPozycjami, or when the
                // document currency equals DomyslnaWaluta. Any other position is skipped silently.
                if ((_czyAvista && !_czyZPozycjami) || dokumentnag.Waluta == DomyslnaWaluta)
                {
                    cdn_api.XLVatInfo_20220 xLVat = new()
                    {
                        Wersja = cdn_api.cdn_api.XL_APIVER
                    };

                    if (_czyAvista)
                    {
                        // Under _czyAvista the amounts come from WyznaczKwotyXlVat, which converts
                        // them by the document's exchange rate when the currency is the default
                        // one.
                        WyznaczKwotyXlVat(dokumentnag, xLVat, VatPosition);

                        if (VatPosition.VatRate > 0)
                            xLVat.FlagaVat = 1;
                        else
                        {
                            // A zero rate takes its flag from the position's own status: taxed
                            // gives 1, exempt 0 and not subject 2. Any other status leaves
                            // FlagaVat at its default.
                            switch (VatPosition.VatStatus)
                            {
                                case (int)VATStatus.Opodatkowana: xLVat.FlagaVat = 1; break;
                                case (int)VATStatus.Zwolniona: xLVat.FlagaVat = 0; break;
                                case (int)VATStatus.NiePodlega: xLVat.FlagaVat = 2; break;
                                default: break;
                            }
                        }
                    }
                    else
                    {
                        // An NB of "PLN" takes the net subtotal, and any other value takes the
                        // gross total. The amounts are written without conversion.
                        if (dokumentnag.NB == "PLN")
                            xLVat.Wartosc = VatPosition.Subtotal.ToString();
                        else
                            xLVat.Wartosc = VatPosition.total.ToString();
                        xLVat.WartoscVat = VatPosition?.Vat.ToString();

                        // Same rule as WstawTowarZPozycji, so product records and register lines
                        // get the same flag for a given rate.
                        VATStatus VatStatus = VatPosition.VatRate > 0 ? VATStatus.Opodatkowana : _stawkaUproszczoneRozAvista;
                        xLVat.FlagaVat = _slownikStawekVAT[VatStatus];
                    }
                    const int p = 100;
                    // The rate is kept in hundredths, so a rate of 23 is stored as 2300. The
                    // lookup query below divides by p again to compare with VAT_Stawka.
                    xLVat.StawkaPod = (int)(VatPosition?.VatRate * p);
                    // The modified line at malyVatInfo receives the same four -1 values.
                    xLVat.DeklMiesiac = -1;
                    xLVat.DeklRok = -1;
                    xLVat.RozliczacP = -1;
                    xLVat.Rozliczac = -1;

                    int i;
                    // A non-zero return from the query means no matching line was read. The output
                    // is then cleared, so the code falls through to adding a new line, or skips
                    // the position when _czyAvista is false.
                    if (ExecSQL_String(string.Format(
                          @"SELECT TOP 1 VaT_Zrodlowa, VAT_Wartosc, VAT_WartoscWal, VAT_KwotaVat, VAT_KwotaVatWal
                        FROM CDN.Vat
                        WHERE VaT_NrID = {0} AND VAT_Stawka = {1} AND VAT_FlagaVat = {2}
                            AND VaT_Excel2K {3}= 0
                            AND Vat_ZrodloKurs <> -2",
                          IdDokumentu, xLVat.StawkaPod / p, xLVat.FlagaVat, _czyPSQL ? "!" : "="
                          ), out string s, 0)
                      != 0)

                        s = string.Empty;

                    // An existing register line for the same document, rate and flag is always
                    // modified, never duplicated. A new line is added only when _czyAvista is set.
                    if (_czyAvista || !string.IsNullOrEmpty(s))
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            cdn_api.XLVatInfo_20220 malyVatInfo = new()
                            {
                                Wersja = cdn_api.cdn_api.XL_APIVER
                            };
                            // The row comes back as semicolon-separated columns in the SELECT
                            // order: source, net, net in currency, VAT and VAT in currency. Only
                            // fields 0, 1 and 3 are read, so s must hold at least four fields.
                            string[] tab = s.Split(';');
                            int.TryParse(tab[0], out malyVatInfo.Zrodlowa);
                            malyVatInfo.Wartosc = tab[1];
                            malyVatInfo.WartoscVat = tab[3];

                            // The change is applied only when the stored VAT is within 0.01 of the
                            // position's VAT. For example, stored 23.00 against 23.01 passes, but
                            // 23.02 does not. Without a match, the line is left as it is and no
                            // error is raised.
                            bool check = false;
                            if (!string.IsNullOrEmpty(malyVatInfo.WartoscVat) &&
                                Math.Abs(Convert.ToDecimal(malyVatInfo.WartoscVat, _kulturaAngielska) - VatPosition.Vat) <= 0.01M)
                            {
                                // When NB equals this fixed text, the stored net value is replaced
                                // by the position's gross total.
                                if (dokumentnag.NB == MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(5544))
                                    malyVatInfo.Wartosc = VatPosition.total.ToString();
                                check = true;
                            }

                            malyVatInfo.StawkaPod = xLVat.StawkaPod;
                            malyVatInfo.FlagaVat = xLVat.FlagaVat;
                            malyVatInfo.DeklMiesiac = -1;
                            malyVatInfo.DeklRok = -1;
                            malyVatInfo.RozliczacP = -1;
                            malyVatInfo.Rozliczac = -1;

                            // ModyfikujVat takes two buffers: the newly built record in xLVat and
                            // the record built from the stored line in malyVatInfo.
                            IntPtr BufVatInfo = Marshal.AllocHGlobal(Marshal.SizeOf(xLVat));
                            IntPtr malyBufVatInfo = Marshal.AllocHGlobal(Marshal.SizeOf(malyVatInfo));
                            Marshal.StructureToPtr(xLVat, BufVatInfo, false);
                            Marshal.StructureToPtr(malyVatInfo, malyBufVatInfo, false);
                            // i starts at -1, so a missing _wnetrzeAPI counts as a failure. Even
                            // so, a failure is reported only when check is true.
                            i = -1;
                            if (!(_wnetrzeAPI is null) && check)
                                i = _wnetrzeAPI(_adresERP, FunkcjeAPI.ModyfikujVat, BufVatInfo, malyBufVatInfo,
                                    ref NumerWpisuVAT);
                            // Copying the buffers back makes any changes the API wrote visible in
                            // the managed structs before the memory is freed.
                            Marshal.PtrToStructure(BufVatInfo, xLVat);
                            Marshal.PtrToStructure(malyBufVatInfo, malyVatInfo);
                            Marshal.FreeHGlobal(BufVatInfo);
                            Marshal.FreeHGlobal(malyBufVatInfo);
                            if (i != 0 && check)
                                ObsluzBladAPI(3, i, FunkcjeAPI.ModyfikujVat);
                        }
                        else if (_czyAvista)
                        {
                            IntPtr BufVatInfo = Marshal.AllocHGlobal(Marshal.SizeOf(xLVat));
                            // The zero-length buffer only supplies a pointer for the second
                            // argument. DodajVat receives no second record.
                            IntPtr VatOut = Marshal.AllocHGlobal(0);
                            Marshal.StructureToPtr(xLVat, BufVatInfo, false);
                            i = -1;
                            if (!(_wnetrzeAPI is null))
                                i = _wnetrzeAPI(_adresERP, FunkcjeAPI.DodajVat, BufVatInfo, VatOut, ref NumerWpisuVAT);
                            Marshal.PtrToStructure(BufVatInfo, xLVat);
                            Marshal.FreeHGlobal(BufVatInfo);
                            Marshal.FreeHGlobal(VatOut);

                            if (i != 0)
                                ObsluzBladAPI(3, i, FunkcjeAPI.DodajVat);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a foreign currency the position's amounts are written unchanged. For the default
        /// currency, the net or gross amount is multiplied by KursL, divided by KursM and by 100,
        /// then rounded to two places, and VAT is recomputed from the rate.
        /// </summary>
        private void WyznaczKwotyXlVat(cdn_api.XLDokumentNagInfo_20220 dokumentVAT, cdn_api.XLVatInfo_20220 xlvat, VatPosition vatGroup)
        {
            decimal amount, amountvat;

            if (DomyslnaWaluta != dokumentVAT.Waluta)
            {
                if (dokumentVAT.NB == "PLN")
                    xlvat.Wartosc = vatGroup.Subtotal.ToString();
                else
                    xlvat.Wartosc = vatGroup.total.ToString();
                xlvat.WartoscVat = vatGroup.Vat.ToString();
                return;
            }

            if (dokumentVAT.NB == "PLN")
            {
                // Net example: Subtotal 1000, KursL 400 and KursM 1 give 1000*400/1/100 = 4000.00.
                // At rate 23, VAT is 4000*23/100 = 920.00.
                amount = Math.Round(((vatGroup.Subtotal * dokumentVAT.KursL) / dokumentVAT.KursM) / 100, 2);
                xlvat.Wartosc = amount.ToString();
                amountvat = Math.Round((amount * vatGroup.VatRate) / 100, 2);
            }
            else
            {
                // Gross example: total 1230 with KursL and KursM both 100 gives 12.30. The VAT
                // share is 12.30*23/(100+23) = 2.30, taken out of the gross amount rather than
                // added to it.
                amount = decimal.Round(((vatGroup.total * dokumentVAT.KursL) / dokumentVAT.KursM) / 100, 2);
                xlvat.Wartosc = amount.ToString();
                amountvat = Math.Round((amount * vatGroup.VatRate) / (100 + vatGroup.VatRate), 2);
            }

            xlvat.WartoscVat = amountvat.ToString();
        }

        /// <summary>
        /// Adds one payment to the record NumerKartoteki through DodajPlatnosc, using the
        /// recognised payment form, type 1 and the due date.
        /// </summary>
        private void UtworzListePoleceniaZaplaty(RecognizedElements recognizedDocument, int NumerKartoteki, cdn_api.XLDokumentNagInfo_20220 dokumentnag)
        {
            cdn_api.XLPlatnoscInfo_20220 platnoscInfo = new();
            DateTime t = DateTime.Now;

            IntPtr BufPlatnoscInfo, X;
            int i;

            platnoscInfo.Wersja = cdn_api.cdn_api.XL_APIVER;

            // If the looked-up form is not an integer, TryParse leaves Forma at 0.
            int.TryParse(UstalFormePlatnosci(recognizedDocument?.PaymentForm), out platnoscInfo.Forma);

            // Typ
            platnoscInfo.Typ = 1;

            // Data
            if (!DateTime.TryParse(recognizedDocument?.DueDate, out t))
                t = DateTime.UtcNow;
            // A missing or unparsable due date falls back to the current UTC time before being
            // turned into a day number.
            platnoscInfo.Data = DataXL(t);

            BufPlatnoscInfo = Marshal.AllocHGlobal(Marshal.SizeOf(platnoscInfo));
            X = Marshal.AllocHGlobal(0);
            Marshal.StructureToPtr(platnoscInfo, BufPlatnoscInfo, false);

            i = -1;
            if (!(_wnetrzeAPI is null)) i = _wnetrzeAPI(_adresERP, FunkcjeAPI.DodajPlatnosc, BufPlatnoscInfo, X, ref NumerKartoteki);

            Marshal.PtrToStructure(BufPlatnoscInfo, platnoscInfo);

            Marshal.FreeHGlobal(BufPlatnoscInfo);
            Marshal.FreeHGlobal(X);
            if (i != 0)
                ObsluzBladAPI(3, i, FunkcjeAPI.DodajPlatnosc);
        }

        /// <summary>
        /// Returns the text the lookup writes to s for the given form name, with quotes doubled.
        /// When the query returns non-zero, a fixed fallback text is used instead.
        /// </summary>
        private string UstalFormePlatnosci(string forma)
        {
            string s;
            if (ExecSQL_String(string.Format(
                    MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(13852),
                    forma?.Replace("'", "''"),
                    _czyPSQL
                        ? MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9496)
                        : MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14074)), out s, 0) != 0)
                s = MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(1776);
            return s;
        }

        /// <summary>
        /// Counts the days between data and a base date parsed from fixed text.
        /// </summary>
        private static int DataXL(DateTime data)
        {
            // The base date plus one day at 18:00 gives 1.75, which floors to 1. Six hours before
            // the base gives -0.25, which floors to -1.
            TimeSpan roznica = data - DateTime.Parse(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14086));
            // Whole days only: a time of day never moves the date forward.
            return (int)Math.Floor(roznica.TotalDays);
        }

        /// <summary>
        /// Same pattern as CzyIstniejeJednostka, but the item number numerTowaru replaces the
        /// constant and the query text differs.
        /// </summary>
        private bool CzyJednostkaPomocniczaTowaru(string jednostka, int numerTowaru)
        {
            string s;
            ExecSQL_String(string.Format(
                MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(12418),
                numerTowaru, jednostka?.Replace("'", "''"),
                _czyPSQL
                    ? MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9496)
                    : MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9490)), out s, 1);
            return s == MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(5298);
        }

        /// <summary>
        /// Same pattern as CzyJednostkaPomocniczaTowaru, with its own query text and the same
        /// expected value.
        /// </summary>
        private bool CzyJednostkaPodstawowaTowaru(string jednostka, int numerTowaru)
        {
            string s;
            ExecSQL_String(string.Format(
                MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(12648),
                numerTowaru, jednostka?.Replace("'", "''"),
                _czyPSQL
                    ? MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9496)
                    : MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9490)), out s, 1);
            return s == MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(5298);
        }

        /// <summary>
        /// Returns whatever ExecSQL_String writes to s for this item. The query's return code is
        /// not consulted.
        /// </summary>
        private string JednostkaDomyslna(int numerTowaru)
        {
            string s;
            ExecSQL_String(string.Format(
                MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(12858),
                numerTowaru), out s, 1);
            return s;
        }

        private string KodStawki(decimal num, VATStatus VatStatus)
        {
            return WyznaczSkroconaCechePozycji(num, VatStatus, VATElement.KodStawki);
        }

        private string Zrodlowa(decimal num, VATStatus VatStatus)
        {
            return WyznaczSkroconaCechePozycji(num, VatStatus, VATElement.Zrodlowa);
        }

        /// <summary>
        /// Shared by KodStawki and Zrodlowa, which differ only in the dictionary column compared.
        /// It returns the SL_ID text of the entry of type 624 whose flag matches _slownikStawekVAT
        /// for the status.
        /// </summary>
        private string WyznaczSkroconaCechePozycji(decimal num, VATStatus VatStatus, VATElement E)
        {
            string s;
            // The rate is formatted with _kulturaAngielska so its decimal separator matches the
            // dictionary text. S2 is searched for a rate code and K2 for a source value.
            ExecSQL_String(string.Format(
              @"SELECT SL_ID FROM CDN.Slowniki WHERE SL_TypID = {0} AND SL_{1} = '{2}' AND SL_Wartosc{4}=0 AND SL_FlVAT = {3}{5}{6}",
              624,
              E.Equals(VATElement.KodStawki) ? "S2" : "K2",
              num.ToString(_kulturaAngielska),
              _slownikStawekVAT[VatStatus],
              _czyPSQL ? "" : "<",
              _czyPSQL ? "" : "",
              _czyPSQL
                  ? MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9496)
                  : MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(9490)
              ), out s, 1);
            return s;
        }

        private int Zaloguj()
        {
            // Logs in with a fixed program identifier. The session number is written into
            // _idSesjiXL.
            cdn_api.XLLoginInfo_20220 LoginInfo = new cdn_api.XLLoginInfo_20220
            {
                Wersja = cdn_api.cdn_api.XL_APIVER,

                ProgramID = "OptimaOCR",

                Winieta = -1
            };
            // The return code of XLLogin is passed back unchanged to the caller.
            return cdn_api.cdn_api.XLLogin(LoginInfo, ref _idSesjiXL);
        }

        private void ObsluzBlad(int status, string tresc, string gid)
        {
            // Reading the delegate into a local first means the field cannot become null between
            // the check and the call.
            XLCallbackKomunikaty msgHandler = _wnetrzeKomunikatow;
            if (msgHandler is null)
                return;
            msgHandler(_adresERP, status, tresc, gid);
        }

        private void ObsluzZalaczniki(string sciezkaPliku, string nazwaPliku, string gid)
        {
            // Same local-copy guard as ObsluzBlad. With no callback set, the attachment is dropped
            // without any report.
            XLCallbackZalaczniki attachmentHandler = _wnetrzeZalacznikow;
            if (attachmentHandler is null)
                return;
            attachmentHandler(_adresERP, sciezkaPliku, nazwaPliku, gid);
        }

        /// <summary>
        /// Builds a message record carrying the function code and the return value powrot. For
        /// example, powrot 5 from DodajVat with a failed lookup shows "(5)" and "(DodajVat)" in the
        /// fallback text.
        /// </summary>
        private void ObsluzBladAPI(int status, int powrot, FunkcjeAPI funkcja, string opis = "")
        {
            cdn_api.XLKomunikatInfo_20220 komunikat = new() { Wersja = cdn_api.cdn_api.XL_APIVER, Funkcja = (int)funkcja, Blad = powrot };
            // For Inna the API description lookup is skipped and the caller's description (opis) is
            // shown. If the lookup fails, the message falls back to the return code and the function
            // name.
            if (funkcja != FunkcjeAPI.Inna && cdn_api.cdn_api.XLOpisBledu(komunikat) == 0)
                ObsluzBlad(status, komunikat.OpisBledu, "");
            else
                ObsluzBlad(status, string.Format(" ... ({0}) .OK ({1}).", powrot,
                    funkcja.Equals(FunkcjeAPI.Inna) ? opis : Enum.GetName(typeof(FunkcjeAPI), funkcja)), "");
        }
    }
}
