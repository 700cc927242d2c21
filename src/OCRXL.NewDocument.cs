/*
 * Creates a new purchase document in the ERP system from a scanned invoice and returns its GID
 * number. The header is filled from recognised invoice data, copied into unmanaged memory and
 * passed to the ERP API through the _wnetrzeAPI delegate; the API writes identifiers such as
 * GIDNumer back into the same structure. The order of steps matters: only after that call succeeds
 * are items, VAT entries and payment orders added, all using the hLibMessage handle the call
 * returned. The document is then closed, its number is read and the scanned file is attached; if
 * closing fails, a second close is made with mode -1.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Comarch.OCR.Model;

namespace OCRXL
{
    public partial class OCRXL
    {
        /// <summary>
        /// Zasilenie obiektu BUF_DOKUMENT danymi z klasy Invoice wraz z pozycjami klasy ProductItem.
        /// </summary>
        /// <param name="invoice">Dane ze skanowania faktury</param>
        /// <returns>Zwraca ID faktury w XL</returns>
        private int NowyDokument(Invoice invoice, int idRachunku, bool bez_potwierdzenia, bool czyZPozycjami)
        {
            // Stays -1 unless the API call runs, so a missing _wnetrzeAPI delegate is reported below
            // as an API error rather than taken as success.
            int wynik = -1;
            // Reset for every document; it is replaced only when a VAT position is found before
            // items are added.
            _stawkaUproszczoneRozAvista = VATStatus.Opodatkowana;
            // Filled through ref by the API call, then passed to every later item, VAT, payment
            // and close call. It stays 0 if the delegate is missing.
            int hLibMessage = 0;
            // Declared outside the try so the returned GIDNumer and the GID parts used after
            // closing can be read from it later.
            cdn_api.XLDokumentNagInfo_20220 dokInfo = new cdn_api.XLDokumentNagInfo_20220();

            try
            {
                dokInfo.Wersja = cdn_api.cdn_api.XL_APIVER;
                dokInfo.Tryb = 2;
                dokInfo.Typ = 1521;
                // Avista is set only when the flag is on; otherwise it keeps the structure's
                // default.
                if (_czyAvista)
                {
                    dokInfo.Avista = 1;
                }
                dokInfo.DokumentObcy = invoice?.RecognizedElements?.DocumentNumber;

                DateTime dataFV;
                // A missing or unparsable issue date falls back to today. Parsing uses the current
                // culture.
                if (!DateTime.TryParse(invoice?.RecognizedElements?.DateOfIssue, out dataFV))
                {
                    dataFV = DateTime.Today;
                }
                dokInfo.Data = DataXL(dataFV);

                // Checked now because dataFV is reused for the sale date on the next line.
                bool dataPoprawna = IsCurrentOrPreviousMonth(dataFV);
                if (!DateTime.TryParse(invoice?.RecognizedElements?.DateOfSale, out dataFV))
                {
                    dataFV = DateTime.Today;
                }
                dokInfo.DataSpr = DataXL(dataFV);
                // Uses the non-short-circuit &, so IsCurrentOrPreviousMonth runs for the sale date even
                // when the issue date already failed.
                if (!(dataPoprawna & IsCurrentOrPreviousMonth(dataFV)))
                {
                    // The date error is only logged; the document is still created.
                    ObsluzBlad(3, Tlumacz("Nieprawidłowa data dokumentu"), "");
                }

                DateTime termin;
                // Termin is left at its default when no due date parses.
                if (DateTime.TryParse(invoice?.RecognizedElements?.DueDate, out termin))
                {
                    dokInfo.Termin = DataXL(termin);
                }

                // If the returned text is not an integer, TryParse sets Forma to 0.
                int.TryParse(UstalFormePlatnosci(invoice?.RecognizedElements?.PaymentForm), out dokInfo.Forma);

                // The seller is looked up by TIN under type 864 first, then 896. A result of 0 is
                // still stored when neither matches.
                int kntNumer = ZnajdzKontrahenta(invoice?.SellerContractor?.Tin, 864);
                if (kntNumer == 0)
                {
                    kntNumer = ZnajdzKontrahenta(invoice?.SellerContractor?.Tin, 896);
                }
                dokInfo.KntNumer = kntNumer;
                dokInfo.KntTyp = 32;
                dokInfo.Rejestr = _rejestr;
                dokInfo.OCR = 1;

                string nazwaSprzedawcy = invoice?.SellerContractor?.CompanyName?.ToString().Replace(";", "");
                string lokal = "";
                if (!string.IsNullOrEmpty(invoice?.SellerContractor?.ApartmentsNumber))
                {
                    // Street, number and apartment are joined with no separator except "/". For
                    // example, "Main", "5" and "3" give "Main5/3".
                    lokal = string.Concat("/", invoice.SellerContractor.ApartmentsNumber);
                }
                string adresSprzedawcy = string.Concat(invoice?.SellerContractor?.Street?.ToString(),
                                                       invoice?.SellerContractor?.StreetNumber?.ToString(),
                                                       lokal).Replace(";", "");

                //Adres sprzedawcy w postaci "numer;typ"
                string sQuery = FindBufferDocument(invoice, 864, dokInfo.KntNumer, nazwaSprzedawcy, adresSprzedawcy);
                // "0;0" means no address was found under type 864, so the search is repeated with
                // 896.
                if (sQuery == "0;0")
                {
                    sQuery = FindBufferDocument(invoice, 896, dokInfo.KntNumer, nazwaSprzedawcy, adresSprzedawcy);
                }
                // FindBufferDocument returns "numer;typ"; the ";" characters are stripped from the name
                // and street so they cannot add extra fields to this split. A missing part reads as 0.
                string[] adres = (sQuery ?? "").Split(new char[] { ';' });
                // Resize also drops any parts beyond the first two.
                Array.Resize(ref adres, 2);
                int.TryParse(adres[0], out dokInfo.AdrNumer);
                int.TryParse(adres[1], out dokInfo.AdrTyp);

                // GetOriginalDocumentNumber returns a single number; a non-zero result becomes AdPNumer, while
                // zero or unparsable text makes the seller and its address the payer.
                sQuery = GetOriginalDocumentNumber(invoice, 864, dokInfo.KntNumer, dokInfo.AdrNumer);
                int.TryParse(sQuery, out int invoiceGid);
                if (invoiceGid != 0)
                {
                    dokInfo.AdPNumer = invoiceGid;
                }
                else
                {
                    dokInfo.AdPNumer = dokInfo.AdrNumer;
                    dokInfo.KnPNumer = dokInfo.KntNumer;
                    dokInfo.KnPTyp = dokInfo.KntTyp;
                }

                CheckVersionId(_centrumOperatora, invoice?.BuyerContractor?.Tin, invoice?.RecognizedElements?.DocumentNumber);
                // Runs once the contractor and address fields it receives are filled.
                CheckDocumentAlreadyImported(dokInfo);

                // Uses the default currency when none was recognised; otherwise SetCurrency sets
                // it from the recognised elements.
                if (string.IsNullOrEmpty(invoice.RecognizedElements?.Currency))
                {
                    // DomyslnaWaluta is used when the currency text is null or empty.
                    dokInfo.Waluta = DomyslnaWaluta;
                }
                else
                {
                    SetCurrency(dokInfo, invoice.RecognizedElements);
                }

                if (czyZPozycjami)
                {
                    // The summary is prepared only when items are imported with the header.
                    SummarizeCorrectionImport(dokInfo, invoice.ProductItems);
                }

                // The buffer is sized to the managed structure. fDeleteOld is false because the
                // memory is newly allocated.
                IntPtr lpData = Marshal.AllocHGlobal(Marshal.SizeOf(dokInfo));
                IntPtr lpWynik = new IntPtr(0);
                Marshal.StructureToPtr(dokInfo, lpData, false);

                wynik = -1;
                // Without the delegate, wynik stays -1 and the error path below runs.
                if (_wnetrzeAPI != null)
                {
                    wynik = _wnetrzeAPI.Invoke(_adresERP, FunkcjeAPI.NowyDokument, lpData, lpWynik, ref hLibMessage);
                }

                // Copying back is what makes the GID fields assigned by the API visible in
                // dokInfo.
                Marshal.PtrToStructure(lpData, dokInfo);
                Marshal.FreeHGlobal(lpData);
                Marshal.FreeHGlobal(lpWynik);
            }
            catch (Exception ex)
            {
                ObsluzBlad(4, Tlumacz("OCRXL@NowyDokument: ") + ex.ToString(), "");
                // Any exception while building or sending the header returns 0 rather than a
                // document number.
                return 0;
            }

            // A non-zero result means the header was not created, so the method returns early. No
            // items are added and no close is attempted.
            if (wynik != 0)
            {
                ObsluzBladAPI(4, wynik, FunkcjeAPI.NowyDokument, "");
                return dokInfo.GIDNumer;
            }

            try
            {
                if (czyZPozycjami)
                {
                    VatPosition znajdz = invoice.VatPositions.FirstOrDefault(x => x.VatStatus == x.VatStatus);
                    if (znajdz != null)
                    {
                        _stawkaUproszczoneRozAvista = (VATStatus)znajdz.VatStatus;
                    }
                    // Items use the handle returned by the header call.
                    AddItems(dokInfo, invoice.ProductItems, hLibMessage);
                }
                // VAT entries and payment orders are created whether or not items were imported.
                UtworzWpisVat(invoice.VatPositions, hLibMessage, dokInfo.GIDNumer, dokInfo);
                UtworzListePoleceniaZaplaty(invoice?.RecognizedElements, hLibMessage, dokInfo);
            }
            catch (Exception ex)
            {
                // Failures here are only logged; closing below is still attempted.
                ObsluzBlad(4, Tlumacz("Tworzenie nowej i numeracja ") + ex.ToString(), "");
            }

            try
            {
                // Closes with mode 1; its result is written back into wynik.
                CloseDocument(ref hLibMessage, 1, dokInfo, idRachunku, out wynik);
                if (wynik == 0)
                {
                    // The four GID parts identify the document whose number PobierzNumerDokumentu
                    // fills in.
                    cdn_api.XLNumerDokumentuInfo_20220 numDok = new cdn_api.XLNumerDokumentuInfo_20220();
                    numDok.Wersja = cdn_api.cdn_api.XL_APIVER;
                    numDok.GIDTyp = dokInfo.GIDTyp;
                    numDok.GIDNumer = dokInfo.GIDNumer;
                    numDok.GIDLp = dokInfo.GIDLp;
                    numDok.GIDFirma = dokInfo.GIDFirma;
                    PobierzNumerDokumentu(numDok);

                    // The logged GID negates GIDFirma when GIDTyp is 1526. For example, type 1526,
                    // firm 5, number 100 and lp 0 give "1526--5-100-0".
                    ObsluzBlad(2,
                          string.Format(Tlumacz("Utworzono dokument {0}"), numDok.NumerDokumentu),
                          string.Format("{0}-{1}-{2}-{3}", dokInfo.GIDTyp, (dokInfo.GIDTyp == 1526 ? -1 : 1) * dokInfo.GIDFirma, dokInfo.GIDNumer, dokInfo.GIDLp));

                    try
                    {
                        // This GID keeps GIDFirma unsigned, unlike the logged one.
                        string gid = string.Format("{0}-{1}-{2}-{3}", dokInfo.GIDTyp, dokInfo.GIDFirma, dokInfo.GIDNumer, dokInfo.GIDLp);
                        if (invoice?.Attachment == null || !bez_potwierdzenia)
                        {
                            // The scanned source file is attached when there is no attachment or
                            // confirmation is required.
                            ObsluzZalaczniki(_sciezkaDoPlikuDokumentu, Path.GetFileName(_sciezkaDoPlikuDokumentu), gid);
                        }
                        else
                        {
                            // The name gets the GID number before the extension. For example,
                            // C:\in\fv.pdf with GIDNumer 42 gives C:\in\fv_42.pdf.
                            string plik = string.Concat(Path.GetDirectoryName(_sciezkaDoPlikuDokumentu), "\\", Path.GetFileNameWithoutExtension(_sciezkaDoPlikuDokumentu), "_", dokInfo.GIDNumer, Path.GetExtension(_sciezkaDoPlikuDokumentu));
                            File.WriteAllBytes(plik, Convert.FromBase64String(""));
                            ObsluzZalaczniki(plik, Path.GetFileName(plik), gid);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Attachment errors are logged and do not change the returned number.
                        ObsluzBlad(4, Tlumacz("Nowy dokument ") + ex.ToString(), "");
                    }
                }
                else
                {
                    ObsluzBladAPI(3, wynik, FunkcjeAPI.ZamknijDokument, "");
                    ObsluzBlad(4, Tlumacz("Nie udało się zamknąć dokumentu"), "");
                    // After a failed close, a second close is made with mode -1, and its own
                    // failure is logged.
                    CloseDocument(ref hLibMessage, -1, dokInfo, idRachunku, out wynik);
                    if (wynik != 0)
                    {
                        ObsluzBladAPI(3, wynik, FunkcjeAPI.ZamknijDokument, "");
                    }
                }
            }
            catch (Exception ex)
            {
                ObsluzBlad(4, String.Format(Tlumacz("NowyDokument.NowyBuforDokumentu: {0}"), ex.ToString()), "");
            }
            // The GID number is returned even when closing or attaching failed.
            return dokInfo.GIDNumer;
        }
    }
}
