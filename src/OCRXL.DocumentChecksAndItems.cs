using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Comarch.OCR.Model;
using cdn_api;

namespace OCRXL
{
    public partial class OCRXL : IOCRXL
    {
        private void CloseDocument(ref int documentId, int mode, XLDokumentNagInfo_20220 header, int registerId, out int result)
        {
            cdn_api.XLZamkniecieDokumentuInfo_20220 closeInfo = new cdn_api.XLZamkniecieDokumentuInfo_20220();
            closeInfo.Wersja = cdn_api.cdn_api.XL_APIVER;
            closeInfo.Tryb = mode;
            bool hasRegister = registerId != 0;
            if (hasRegister) { closeInfo.RkbID = registerId; }

            IntPtr ptrSzamkuj = Marshal.AllocHGlobal(Marshal.SizeOf(closeInfo));
            IntPtr ptr = Marshal.AllocHGlobal(0);
            Marshal.StructureToPtr(closeInfo, ptrSzamkuj, false);
            result = -1;
            if (_wnetrzeAPI != null)
            {
                result = _wnetrzeAPI.Invoke(_adresERP, FunkcjeAPI.ZamknijDokument, ptrSzamkuj, ptr, ref documentId);
            }

            Marshal.PtrToStructure(ptrSzamkuj, closeInfo);
            Marshal.FreeHGlobal(ptrSzamkuj);
            Marshal.FreeHGlobal(ptr);
        }

        private static bool IsCurrentOrPreviousMonth(DateTime date)
        {
            DateTime dateTime = DateTime.Now;
            if (dateTime.Month != date.Month)
            {
                dateTime = DateTime.Now;
                int month = dateTime.Month;
                if (month != date.AddMonths(1).Month)
                {
                    return false;
                }
                date = date.AddMonths(1);
            }
            dateTime = DateTime.Now;
            return dateTime.Year == date.Year;
        }

        private void CheckDocumentAlreadyImported(XLDokumentNagInfo_20220 header)
        {
            if (string.IsNullOrEmpty(header.DokumentObcy))
            {
                return;
            }
            string text;
            ExecSQL_String($"SELECT BUF_ID FROM [CDN].[DokumentyBufor] WHERE BUF_DokumentMigracja = 1 AND BUF_NumerOryginalny='{header.DokumentObcy.Replace("'", "''")}' AND BUF_KNTNumer={header.KntNumer} AND BUF_KNTTyp=1521 AND BUF_Typ=6", out text, 1);
            bool flag = !string.IsNullOrEmpty(text);
            if (flag)
            {
                this.ObsluzBlad(3, string.Format(Tlumacz("Wybrany dokument {0} został już wcześniej zaimportowany."), header.DokumentObcy), "");
            }
        }

        private void SummarizeCorrectionImport(XLDokumentNagInfo_20220 header, List<ProductItem> items)
        {
            foreach (ProductItem current in items)
            {
                bool flag = this.IsItemValid(current);
                if (flag)
                {
                    this.CountItemStatuses(header, current);
                }
            }
            bool flag2 = this._liczbaPozycjiBrutto > this._liczbaPozycjiNetto;
            if (flag2)
            {
                header.NB = "Import korygujący zakończony.";
            }
            else
            {
                header.NB = "Import korygujący zakończony z błędem. Proszę skontaktować się z pomocą techniczną.";
            }
        }

        private void CountItemStatuses(XLDokumentNagInfo_20220 header, ProductItem item)
        {
            bool flag = item.BruttoUnitPrice != null;
            if (flag)
            {
                bool flag2 = (int)item.BruttoUnitPrice.Status == 1 || item.Brutto?.Status == 1;
                if (flag2)
                {
                    this._liczbaPozycjiBrutto++;
                }
            }
            bool flag3 = item.NettoUnitPrice == null;
            if (flag3)
            {
                return;
            }
            bool flag4 = (int)item.NettoUnitPrice.Status == 1 || item.Netto?.Status == 1;
            if (flag4)
            {
                this._liczbaPozycjiNetto++;
            }
        }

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
            bool flag = ExecSQL_String(string.Format("SELECT pole FROM(SELECT DISTINCT tresc as pole FROM cdn.DokumentyBufor WHERE buf_DokumentMigShortGUID = '{5}' {6} UNION ALL SELECT DISTINCT trn_numerbeznumerow as pole FROM cdn.DokumentyBufor JOIN cdn.TransNag ON buf_DokumentMigShortGUID = cast(trn_guidmig AS VARCHAR (40)) WHERE buf_DokumentMigShortGUID = '{5}' {8}) q", args), out result, 0) == 0;
            if (!flag)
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
            int.TryParse(result?.Length > 2 ? result.Substring(2) : result, out num);
            bool flag = num > 0;
            if (flag)
            {
                result = documentId.ToString();
            }
            else
            {
                bool flag2 = ExecSQL_String($"SELECT pole FROM(SELECT DISTINCT tresc as pole FROM cdn.DokumentyBufor WHERE buf_DokumentMigShortGUID = '{shortGuid}' AND buf_doktyp={documentType} UNION ALL SELECT DISTINCT trn_numerbeznumerow as pole FROM cdn.DokumentyBufor JOIN cdn.TransNag ON buf_DokumentMigShortGUID = cast(trn_guidmig AS VARCHAR (40)) WHERE buf_DokumentMigShortGUID = '{shortGuid}' AND buf_doktyp=16) q", out result, 0) != 0;
                if (flag2)
                {
                    result = "NA1234";
                }
            }
            return result;
        }

        private void CheckVersionId(int shortGuid, string versionId, string documentNumber)
        {
            string text = this.GetVersionId(shortGuid);
            bool flag = string.Equals(text, versionId) && text != "";
            if (flag)
            {
                return;
            }
            text = this.GetVersionId(1);
            bool flag2 = string.Equals(text, versionId) && text != "";
            if (flag2)
            {
                return;
            }
            bool flag3 = string.IsNullOrEmpty(versionId);
            if (flag3)
            {
                return;
            }
            this.ObsluzBlad(3, string.Format(Tlumacz("Wybrany dokument {0} nie zawiera dodatkowego identyfikatora."), documentNumber), "");
        }

        private string GetVersionId(int shortGuid)
        {
            string text = string.Empty;
            string text2 = string.Empty;
            bool flag = ExecSQL_String($"SELECT TOP 1 tresc FROM cdn.DokumentyBufor WHERE buf_DokumentMigShortGUID = '{shortGuid}' AND buf_DokumentAkronim = '-4272'", out text, 0) == 0;
            if (!flag)
            {
                text = string.Empty;
            }
            if (!string.IsNullOrEmpty(text))
            {
                text2 = text.Replace("VersionId=", "");
            }
            return text2;
        }

        private void SetCurrency(XLDokumentNagInfo_20220 header, RecognizedElements elements)
        {
            header.Waluta = elements.GetCurrencySymbol();
            header.KursL = Convert.ToInt32(elements.CurrencyExchange.Rate * new decimal(100) * new decimal(100));
            header.KursM = Convert.ToInt32(elements.GetExchangeUnit() * new decimal(100));
        }

        private void AddItems(XLDokumentNagInfo_20220 header, List<ProductItem> items, int documentId)
        {
            bool flag = false;
            foreach (ProductItem current in items)
            {
                bool flag2 = this.IsItemValid(current);
                if (flag2)
                {
                    this.AddItem(header, current, documentId);
                }
                else
                {
                    flag = true;
                }
            }
            bool flag3 = flag;
            if (flag3)
            {
                this.ObsluzBlad(3, Tlumacz("Jedna lub więcej pozycji na dokumencie posiada wartości niepoprawne dla importu korygującego."), "");
            }
        }

        private bool IsItemValid(ProductItem item)
        {
            bool flag = item == null;
            if (flag)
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
            bool flag2 = this._czyAvista;
            if (flag2)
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
            bool flag3 = this._wnetrzeAPI != null;
            if (flag3)
            {
                num = this._wnetrzeAPI(this._adresERP, FunkcjeAPI.DodajPozycje, intPtr, intPtr2, ref documentId);
            }
            Marshal.PtrToStructure(intPtr, elementInfo);
            Marshal.FreeHGlobal(intPtr);
            Marshal.FreeHGlobal(intPtr2);
            bool flag4 = num != 0;
            if (flag4)
            {
                this.ObsluzBladAPI(4, num, FunkcjeAPI.DodajPozycje, "");
            }
        }

        private void SetItemPrices(XLDokumentNagInfo_20220 header, XLDokumentElemInfo_20220 element, ProductItem item)
        {
            this.AddProductsRow(element, item);
            element.Optymalizuj = -1;
            element.Rownanie = 1;
            element.Waluta = header.Waluta;
            SetIDNNB(header, element, item);
            this.SetVATStatus(element, item);
        }

        private static void SetItemName(object element, object item)
        {
            ((cdn_api.XLDokumentElemInfo_20220)element).TowarNazwa = ((ProductItem)item).Name;
        }

        private static void SetItemProduct(object element, object item)
        {
            ((cdn_api.XLDokumentElemInfo_20220)element).TowarEAN = ((ProductItem)item).EAN;
            ((cdn_api.XLDokumentElemInfo_20220)element).TowarKod = ((ProductItem)item).ProductCode;
            string text;
            ExecSQL_String($"SELECT TwrOpis FROM CDN.Towary where TwrNumer = {((cdn_api.XLDokumentElemInfo_20220)element).TwrNumer}", out text, 1);
            bool flag = text == "";
            if (flag)
            {
                ((cdn_api.XLDokumentElemInfo_20220)element).TowarNazwa = ((ProductItem)item).Name;
            }
        }
    }
}
