/*
 * Checks OCR-recognized invoices against the ERP document buffer and writes their headers and
 * items into the ERP through a native API delegate. Each item is validated, filled with name or
 * product data, prices, currency and VAT settings, marshalled into unmanaged memory and sent by
 * itself. Documents are closed the same way, with the document id passed by reference so the API
 * can change it. SQL lookups keyed by the short migration GUID find earlier imports, original
 * document numbers and version identifiers, and raise problems through ObsluzBlad. The gross and
 * net item counters are instance fields, so CountItemStatuses must run before
 * SummarizeCorrectionImport compares them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Comarch.OCR.Model;
using cdn_api;

namespace OCRXL
{
    public partial class OCRXL : IOCRXL
    {
        /// <summary>
        /// Packs the close settings into an unmanaged struct, passes it to the API with the
        /// document id by reference, then copies the struct back and frees both buffers; result
        /// stays -1 when no API delegate is set.
        /// </summary>
        private void CloseDocument(ref int documentId, int mode, XLDokumentNagInfo_20220 header, int registerId, out int result)
        {
            cdn_api.XLZamkniecieDokumentuInfo_20220 closeInfo = new cdn_api.XLZamkniecieDokumentuInfo_20220();
            closeInfo.Wersja = cdn_api.cdn_api.XL_APIVER;
            closeInfo.Tryb = mode;
            // A zero register id leaves RkbID at its default rather than writing zero into it.
            bool hasRegister = registerId != 0;
            if (hasRegister) { closeInfo.RkbID = registerId; }

            IntPtr ptrSzamkuj = Marshal.AllocHGlobal(Marshal.SizeOf(closeInfo));
            // A zero-byte block is passed as the second API argument, and it is freed like the
            // struct buffer.
            IntPtr ptr = Marshal.AllocHGlobal(0);
            Marshal.StructureToPtr(closeInfo, ptrSzamkuj, false);
            result = -1;
            if (_wnetrzeAPI != null)
            {
                result = _wnetrzeAPI.Invoke(_adresERP, FunkcjeAPI.ZamknijDokument, ptrSzamkuj, ptr, ref documentId);
            }

            // Reading the struct back after the call brings any fields the API changed into
            // closeInfo before the memory is released.
            Marshal.PtrToStructure(ptrSzamkuj, closeInfo);
            Marshal.FreeHGlobal(ptrSzamkuj);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Compares only month and year against the current clock. For example, with now in January
        /// and a date in December of the year before, the months differ, adding one month moves the
        /// date into January of the current year, and the years match, so the result is true.
        /// </summary>
        private static bool IsCurrentOrPreviousMonth(DateTime date)
        {
            DateTime dateTime = DateTime.Now;
            if (dateTime.Month != date.Month)
            {
                if (dateTime.Month != date.AddMonths(1).Month)
                {
                    return false;
                }
                date = date.AddMonths(1);
            }
            return dateTime.Year == date.Year;
        }

        private void CheckDocumentAlreadyImported(XLDokumentNagInfo_20220 header)
        {
            if (string.IsNullOrEmpty(header.DokumentObcy))
            {
                return;
            }
            string text;
            // Quotes in the foreign number are doubled before it is put into the SQL literal; any
            // non-empty BUF_ID result means a matching buffer record already exists.
            ExecSQL_String($"SELECT BUF_ID FROM [CDN].[DokumentyBufor] WHERE BUF_DokumentMigracja = 1 AND BUF_NumerOryginalny='{header.DokumentObcy.Replace("'", "''")}' AND BUF_KNTNumer={header.KntNumer} AND BUF_KNTTyp=1521 AND BUF_Typ=6", out text, 1);
            if (!string.IsNullOrEmpty(text))
            {
                this.ObsluzBlad(3, string.Format(Tlumacz("Wybrany dokument {0} został już wcześniej zaimportowany."), header.DokumentObcy), "");
            }
        }

        /// <summary>
        /// Only items that pass IsItemValid are counted. The import is reported complete only when
        /// more items have a gross status of 1 than a net status of 1; for example, 3 gross against
        /// 2 net gives the completed message, and 2 against 2 gives the error text.
        /// </summary>
        private void SummarizeCorrectionImport(XLDokumentNagInfo_20220 header, List<ProductItem> items)
        {
            foreach (ProductItem current in items)
            {
                if (this.IsItemValid(current))
                {
                    this.CountItemStatuses(header, current);
                }
            }
            if (this._liczbaPozycjiBrutto > this._liczbaPozycjiNetto)
            {
                header.NB = "Import korygujący zakończony.";
            }
            else
            {
                header.NB = "Import korygujący zakończony z błędem. Proszę skontaktować się z pomocą techniczną.";
            }
        }

        /// <summary>
        /// One item can raise both counters. A null unit price skips its side, even when the
        /// matching total has status 1.
        /// </summary>
        private void CountItemStatuses(XLDokumentNagInfo_20220 header, ProductItem item)
        {
            if (item.BruttoUnitPrice != null)
            {
                if (item.BruttoUnitPrice.Status == 1 || item.Brutto?.Status == 1)
                {
                    this._liczbaPozycjiBrutto++;
                }
            }
            if (item.NettoUnitPrice == null)
            {
                return;
            }
            if (item.NettoUnitPrice.Status == 1 || item.Netto?.Status == 1)
            {
                this._liczbaPozycjiNetto++;
            }
        }

        /// <summary>
        /// With a short GUID of 0, only the buffer text is queried. Otherwise the buffer text is
        /// joined by UNION ALL with trade numbers whose migration GUID, cast to text, equals the
        /// buffer GUID. The extra type filters are added only when _czyPSQL is false, and a failing
        /// query returns "-1".
        /// </summary>
        private string FindBufferDocument(Invoice invoice, int documentType, int shortGuid, string documentNumber, string sellerName)
        {
            string result;
            if (shortGuid == 0)
            {
                bool failed = ExecSQL_String(string.Format("SELECT pole FROM(SELECT DISTINCT tresc as pole FROM cdn.DokumentyBufor WHERE buf_DokumentMigShortGUID = '{0}' {1}) q", shortGuid, (!this._czyPSQL) ? "AND buf_doktyp=6" : ""), out result, 0) != 0;
                if (failed)
                {
                    result = "-1";
                }
                return result;
            }
            // Every text value has its single quotes doubled; a null source stays null.
            object[] args = new object[]
            {
                documentNumber?.Replace("'", "''"),
                sellerName?.Replace("'", "''"),
                invoice?.SellerContractor?.City?.Replace("'", "''"),
                invoice?.SellerContractor?.PostCode?.Replace("'", "''"),
                invoice?.SellerContractor?.Tin?.Replace("'", "''"),
                shortGuid,
                (!this._czyPSQL) ? "AND buf_doktyp=6" : "",
                documentType,
                (!this._czyPSQL) ? "AND trn_typ='L' AND buf_doktyp=16" : ""
            };
            bool succeeded = ExecSQL_String(string.Format("SELECT pole FROM(SELECT DISTINCT tresc as pole FROM cdn.DokumentyBufor WHERE buf_DokumentMigShortGUID = '{5}' {6} UNION ALL SELECT DISTINCT trn_numerbeznumerow as pole FROM cdn.DokumentyBufor JOIN cdn.TransNag ON buf_DokumentMigShortGUID = cast(trn_guidmig AS VARCHAR (40)) WHERE buf_DokumentMigShortGUID = '{5}' {8}) q", args), out result, 0) == 0;
            if (!succeeded)
            {
                result = "-1";
            }
            return result;
        }

        private string GetOriginalDocumentNumber(Invoice invoice, int shortGuid, int documentType, int documentId)
        {
            string result;
            ExecSQL_String($"SELECT TOP 1 pole FROM(SELECT DISTINCT tresc as pole FROM cdn.DokumentyBufor WHERE buf_DokumentMigShortGUID = '{shortGuid}' AND buf_doktyp={documentType} UNION ALL SELECT DISTINCT trn_numerbeznumerow as pole FROM cdn.DokumentyBufor JOIN cdn.TransNag ON buf_DokumentMigShortGUID = cast(trn_guidmig AS VARCHAR (40)) WHERE buf_DokumentMigShortGUID = '{shortGuid}' AND buf_doktyp=16) q where LEFT(pole, 2) = 'NA'", out result, 0);
            int num;
            // Drops the first two characters before parsing, so a value such as "NA15" parses as
            // 15. A null or non-numeric value leaves num at 0.
            int.TryParse(result?.Length > 2 ? result.Substring(2) : result, out num);
            if (num > 0)
            {
                // A positive number after the prefix makes the method return the given document id
                // as text in place of the number it found.
                result = documentId.ToString();
            }
            else
            {
                // The same union query without the 'NA' filter and TOP 1 supplies the number when
                // the prefixed lookup gave nothing usable.
                bool failed = ExecSQL_String($"SELECT pole FROM(SELECT DISTINCT tresc as pole FROM cdn.DokumentyBufor WHERE buf_DokumentMigShortGUID = '{shortGuid}' AND buf_doktyp={documentType} UNION ALL SELECT DISTINCT trn_numerbeznumerow as pole FROM cdn.DokumentyBufor JOIN cdn.TransNag ON buf_DokumentMigShortGUID = cast(trn_guidmig AS VARCHAR (40)) WHERE buf_DokumentMigShortGUID = '{shortGuid}' AND buf_doktyp=16) q", out result, 0) != 0;
                if (failed)
                {
                    result = "NA1234";
                }
            }
            return result;
        }

        /// <summary>
        /// The given version id is accepted when it matches the id stored for this short GUID, or
        /// the id stored under GUID 1. An empty stored id never counts as a match. With no match,
        /// the error is raised only when versionId is not empty.
        /// </summary>
        private void CheckVersionId(int shortGuid, string versionId, string documentNumber)
        {
            string text = this.GetVersionId(shortGuid);
            if (string.Equals(text, versionId) && text != "")
            {
                return;
            }
            text = this.GetVersionId(1);
            if (string.Equals(text, versionId) && text != "")
            {
                return;
            }
            if (string.IsNullOrEmpty(versionId))
            {
                return;
            }
            this.ObsluzBlad(3, string.Format(Tlumacz("Wybrany dokument {0} nie zawiera dodatkowego identyfikatora."), documentNumber), "");
        }

        private string GetVersionId(int shortGuid)
        {
            string text = string.Empty;
            string text2 = string.Empty;
            // Reads the text stored under the marker akronim for this GUID; a failed query falls
            // back to an empty string.
            bool succeeded = ExecSQL_String($"SELECT TOP 1 tresc FROM cdn.DokumentyBufor WHERE buf_DokumentMigShortGUID = '{shortGuid}' AND buf_DokumentAkronim = '-4272'", out text, 0) == 0;
            if (!succeeded)
            {
                text = string.Empty;
            }
            if (!string.IsNullOrEmpty(text))
            {
                // Removes the "VersionId=" prefix, so "VersionId=7" becomes "7".
                text2 = text.Replace("VersionId=", "");
            }
            return text2;
        }

        private void SetCurrency(XLDokumentNagInfo_20220 header, RecognizedElements elements)
        {
            header.Waluta = elements.GetCurrencySymbol();
            // The rate is scaled by 10,000 and the unit by 100, so a rate of 4.25 with a unit of 1
            // gives KursL 42500 and KursM 100. Convert.ToInt32 rounds to the nearest integer and
            // throws on overflow.
            header.KursL = Convert.ToInt32(elements.CurrencyExchange.Rate * new decimal(100) * new decimal(100));
            header.KursM = Convert.ToInt32(elements.GetExchangeUnit() * new decimal(100));
        }

        /// <summary>
        /// Valid items are added first; invalid ones are skipped, and a single error is raised
        /// after the loop if any were found.
        /// </summary>
        private void AddItems(XLDokumentNagInfo_20220 header, List<ProductItem> items, int documentId)
        {
            bool invalidFound = false;
            foreach (ProductItem current in items)
            {
                if (this.IsItemValid(current))
                {
                    this.AddItem(header, current, documentId);
                }
                else
                {
                    invalidFound = true;
                }
            }
            if (invalidFound)
            {
                this.ObsluzBlad(3, Tlumacz("Jedna lub więcej pozycji na dokumencie posiada wartości niepoprawne dla importu korygującego."), "");
            }
        }

        /// <summary>
        /// An item needs a positive count and at least one positive amount, checked in the order
        /// net total, gross total, net unit price, gross unit price; the first positive one
        /// decides.
        /// </summary>
        private bool IsItemValid(ProductItem item)
        {
            if (item == null)
            {
                return false;
            }
            if (item.Count == null || item.Count.Value <= default(decimal))
            {
                return false;
            }
            if (item.Netto != null && item.Netto.Value > default(decimal))
            {
                return true;
            }
            if (item.Brutto != null && item.Brutto.Value > default(decimal))
            {
                return true;
            }
            if (item.NettoUnitPrice != null && item.NettoUnitPrice.Value > default(decimal))
            {
                return true;
            }
            return item.BruttoUnitPrice != null && item.BruttoUnitPrice.Value > default(decimal);
        }

        private void AddItem(XLDokumentNagInfo_20220 header, ProductItem item, int documentId)
        {
            cdn_api.XLDokumentElemInfo_20220 elementInfo = new cdn_api.XLDokumentElemInfo_20220();
            elementInfo.Wersja = cdn_api.cdn_api.XL_APIVER;
            elementInfo.TwrReq = 1;
            elementInfo.TwrTyp = 16;
            // In _czyAvista mode the item is written with no product number and only its name.
            // Otherwise the basic data is filled first, and that must happen before SetItemProduct
            // reads TwrNumer.
            if (this._czyAvista)
            {
                elementInfo.TwrNumer = 0;
                SetItemName(elementInfo, item);
            }
            else
            {
                this.UzupelnijDanePodstawowe(header, elementInfo, item);
                SetItemProduct(elementInfo, item);
            }
            this.SetItemPrices(header, elementInfo, item);
            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(elementInfo));
            IntPtr intPtr2 = Marshal.AllocHGlobal(0);
            Marshal.StructureToPtr(elementInfo, intPtr, false);
            int num = -1;
            if (this._wnetrzeAPI != null)
            {
                num = this._wnetrzeAPI(this._adresERP, FunkcjeAPI.DodajPozycje, intPtr, intPtr2, ref documentId);
            }
            Marshal.PtrToStructure(intPtr, elementInfo);
            Marshal.FreeHGlobal(intPtr);
            Marshal.FreeHGlobal(intPtr2);
            // The API result is checked only after the struct is copied back and both buffers are
            // freed, so an error report does not leave unmanaged memory behind.
            if (num != 0)
            {
                this.ObsluzBladAPI(4, num, FunkcjeAPI.DodajPozycje, "");
            }
        }

        private void SetItemPrices(XLDokumentNagInfo_20220 header, XLDokumentElemInfo_20220 element, ProductItem item)
        {
            // The products row is filled first, then the fixed settings, the header currency, the
            // identifier data and finally the VAT status.
            this.AddProductsRow(element, item);
            element.Optymalizuj = -1;
            element.Rownanie = 1;
            element.Waluta = header.Waluta;
            SetIDNNB(header, element, item);
            this.SetVATStatus(element, item);
        }

        private static void SetItemName(XLDokumentElemInfo_20220 element, ProductItem item)
        {
            element.TowarNazwa = item.Name;
        }

        private static void SetItemProduct(XLDokumentElemInfo_20220 element, ProductItem item)
        {
            element.TowarEAN = item.EAN;
            element.TowarKod = item.ProductCode;
            string text;
            // Looks up the description of the product whose number is already on the element; the
            // recognized name is used only when this query gives an empty string.
            ExecSQL_String($"SELECT TwrOpis FROM CDN.Towary where TwrNumer = {element.TwrNumer}", out text, 1);
            if (text == "")
            {
                element.TowarNazwa = item.Name;
            }
        }
    }
}
