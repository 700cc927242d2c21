/*
 * Fills one document line's unit, quantity, price and VAT fields from an OCR-read ProductItem.
 * AddProductsRow matches the unit against the unit lookups. It then either reads only the unit's
 * decimal format (SetUnitFormat) or loads a conversion (AddConverter), which also rescales the
 * quantity. ConvertDecimalToProperFormat settles JmFormat last, with -1 meaning it was never set.
 * SetVATStatus writes StawkaPod, and the pricing helpers behind SetIDNNB read the rate only from
 * that field, so it must be set before gross/net conversion can apply VAT.
 */
using cdn_api;
using Comarch.OCR.Model;
using System;
using System.Linq;

namespace OCRXL
{
    public partial class OCRXL : IOCRXL
    {
        private void AddProductsRow(XLDokumentElemInfo_20220 xLDokumentElemInfo, ProductItem product)
        {
            bool unitFormatOnly = false;
            string suffix = OCRXL.FieldAlias.GetValue(1998).ToString();
            // -1 marks that no format has come from the database yet. ConvertDecimalToProperFormat
            // turns it into 0 if it is still -1 at the end.
            xLDokumentElemInfo.JmFormat = -1;
            if (product.Unit != null)
            {
                // With no linked product, the unit is only checked for existence, first as read
                // and then with the suffix appended. No conversion or format lookup is done.
                if (xLDokumentElemInfo.TwrNumer == 0)
                {
                    if (CzyIstniejeJednostka(product.Unit))
                    {
                        xLDokumentElemInfo.JmZ = product.Unit;
                    }
                    else if (!product.Unit.Contains(suffix) && CzyIstniejeJednostka(product.Unit + suffix))
                    {
                        xLDokumentElemInfo.JmZ = product.Unit + suffix;
                    }
                }
                else
                {
                    // For a linked product an auxiliary unit gets a conversion. The base unit only
                    // needs its format. The suffixed name is tried only when the read unit does
                    // not already contain the suffix.
                    if (CzyJednostkaPomocniczaTowaru(product.Unit, xLDokumentElemInfo.TwrNumer))
                    {
                        xLDokumentElemInfo.JmZ = product.Unit;
                    }
                    else if (CzyJednostkaPodstawowaTowaru(product.Unit, xLDokumentElemInfo.TwrNumer))
                    {
                        xLDokumentElemInfo.JmZ = product.Unit;
                        unitFormatOnly = true;
                    }
                    else if (!product.Unit.Contains(suffix))
                    {
                        if (CzyJednostkaPomocniczaTowaru(product.Unit + suffix, xLDokumentElemInfo.TwrNumer))
                        {
                            xLDokumentElemInfo.JmZ = product.Unit + suffix;
                        }
                        else if (CzyJednostkaPodstawowaTowaru(product.Unit + suffix, xLDokumentElemInfo.TwrNumer))
                        {
                            xLDokumentElemInfo.JmZ = product.Unit + suffix;
                            unitFormatOnly = true;
                        }
                    }
                    if (unitFormatOnly)
                    {
                        SetUnitFormat(xLDokumentElemInfo);
                    }
                    else if (!string.IsNullOrWhiteSpace(xLDokumentElemInfo.JmZ))
                    {
                        AddConverter(xLDokumentElemInfo, product);
                    }
                }
            }
            // Reached when no candidate matched or the unit was null. The error names the first
            // non-blank of name, code and EAN. A default unit is assigned only when no product is
            // linked, so a linked product can keep a blank JmZ.
            if (string.IsNullOrWhiteSpace(xLDokumentElemInfo.JmZ))
            {
                string text = Enumerable.FirstOrDefault<string>(new string[]
                {
                        product.Name,
                        product.ProductCode,
                        product.EAN
                }, t => !string.IsNullOrWhiteSpace(t)) ?? "";
                ObsluzBlad(3, string.Format(Tlumacz(OCRXL.FieldAlias.GetValue(1999).ToString()), text), "");
                if (xLDokumentElemInfo.TwrNumer == 0)
                {
                    xLDokumentElemInfo.JmZ = JednostkaDomyslna(xLDokumentElemInfo.TwrNumer);
                }
            }
            // AddConverter may already have stored a converted quantity. Only an empty Ilosc gets
            // the raw count, rounded to 4 places and formatted in the English culture.
            if (string.IsNullOrEmpty(xLDokumentElemInfo.Ilosc))
            {
                xLDokumentElemInfo.Ilosc = Math.Round(product.Count.Value, 4).ToString(_kulturaAngielska);
            }
            ConvertDecimalToProperFormat(xLDokumentElemInfo, product.Count.Value);
        }

        private void AddConverter(XLDokumentElemInfo_20220 xLDokumentElemInfo, ProductItem product)
        {
            string str;
            // Single quotes are doubled so the unit can be embedded as a literal in the formatted
            // SQL. The template and two fragments are chosen by _czyPSQL.
            string unit = xLDokumentElemInfo.JmZ == null ? null : xLDokumentElemInfo.JmZ.Replace("'", "''");
            ExecSQL_String(string.Format(OCRXL.FieldAlias.GetValue(1994).ToString(), xLDokumentElemInfo.TwrNumer, unit, _czyPSQL ? OCRXL.FieldAlias.GetValue(1996) : OCRXL.FieldAlias.GetValue(1995), _czyPSQL ? OCRXL.FieldAlias.GetValue(1993) : OCRXL.FieldAlias.GetValue(1992)), out str, 1);
            // An empty result leaves the element unchanged, so JmFormat stays -1 and Ilosc is
            // filled later from the raw count.
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            // The query result is expected as four semicolon-separated integers: multiplier,
            // divisor, decimal format and unit type.
            string[] values = str.Split(new char[]
            {
                ';'
            });
            xLDokumentElemInfo.PrzeliczL = Convert.ToInt32(values[0]);
            xLDokumentElemInfo.PrzeliczM = Convert.ToInt32(values[1]);
            xLDokumentElemInfo.JmFormat = Convert.ToInt32(values[2]);
            xLDokumentElemInfo.TypJm = Convert.ToInt32(values[3]);
            // The quantity is scaled by PrzeliczL/PrzeliczM. For example, Count 2 with L 5 and M 2
            // gives 2 × 2.5 = 5.0000 before rounding to 4 places.
            decimal ilosc = Math.Round((decimal)product.Count * ((decimal)xLDokumentElemInfo.PrzeliczL / (decimal)xLDokumentElemInfo.PrzeliczM), 4);
            xLDokumentElemInfo.Ilosc = ilosc.ToString(_kulturaAngielska);
        }

        private void SetUnitFormat(XLDokumentElemInfo_20220 xLDokumentElemInfo)
        {
            string str;
            ExecSQL_String(string.Format(OCRXL.FieldAlias.GetValue(2000).ToString(), xLDokumentElemInfo.TwrNumer), out str, 1);
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            int val;
            // A value that fails to parse sets val to 0, so JmFormat becomes 0 rather than staying
            // -1.
            int.TryParse(str, out val);
            xLDokumentElemInfo.JmFormat = val;
        }

        private void ConvertDecimalToProperFormat(XLDokumentElemInfo_20220 xLDokumentElemInfo, decimal price)
        {
            if (xLDokumentElemInfo.JmFormat == -1)
            {
                xLDokumentElemInfo.JmFormat = 0;
                return;
            }
            // Byte 2 of the decimal's flags word is its scale, the number of digits after the
            // point. The value passes through double first, so trailing zeros drop out: 2.50 gives
            // scale 1.
            int num = BitConverter.GetBytes(decimal.GetBits(Convert.ToDecimal(Convert.ToDouble(price)))[3])[2];
            // JmFormat is only ever raised, so the unit's format wins unless the value itself has
            // more decimal places.
            if (num > xLDokumentElemInfo.JmFormat)
            {
                xLDokumentElemInfo.JmFormat = num;
            }
        }

        private static void SetIDNNB(XLDokumentNagInfo_20220 dok, XLDokumentElemInfo_20220 target, ProductItem value)
        {
            // Documents whose NB equals the configured value get their id through SetProductsPriceByBrutto. All
            // others use SetProductsPriceByNetto.
            if (object.Equals(dok.NB, OCRXL.FieldAlias.GetValue(4032).ToString()))
            {
                SetProductsPriceByBrutto(target, value);
                return;
            }
            SetProductsPriceByNetto(target, value);
        }

        private static void SetProductsPriceByBrutto(XLDokumentElemInfo_20220 elem, ProductItem item)
        {
            // The checks run in a fixed order, gross total first, then gross unit price, then
            // derived values. The first branch taken wins and returns. StawkaPod holds the rate
            // times 100, and the helpers take it as a percent.
            if (item.Brutto != null && (decimal)item.Brutto != 0m)
            {
                elem.Wartosc = ((decimal)item.Brutto).ToString(_kulturaAngielska);
                return;
            }
            if (item.BruttoUnitPrice != null && (decimal)item.BruttoUnitPrice != 0m)
            {
                elem.Cena = ((decimal)item.BruttoUnitPrice).ToString(_kulturaAngielska);
                return;
            }
            if (item.Netto != null && (decimal)item.Netto != 0m || elem.StawkaPod > 0)
            {
                elem.Wartosc = DecimalPriceWithVAT((decimal)item.Netto, elem.StawkaPod / 100m).ToString(_kulturaAngielska);
                return;
            }
            if (item.NettoUnitPrice != null && (decimal)item.NettoUnitPrice != 0m || elem.StawkaPod > 0)
            {
                elem.Cena = DecimalPriceWithVAT((decimal)item.NettoUnitPrice, elem.StawkaPod / 100m).ToString(_kulturaAngielska);
            }
        }

        /// <summary>
        /// Order is net total, net unit price, then gross total and gross unit price converted to
        /// net. Unlike the gross path, the direct net checks need a positive value, not just a
        /// non-zero one. The first branch taken returns.
        /// </summary>
        private static void SetProductsPriceByNetto(XLDokumentElemInfo_20220 elem, ProductItem item)
        {
            if (item.Netto != null && (decimal)item.Netto > 0m)
            {
                // WartoscOst is set to 1 only in the branches that fill Wartosc (the total), not
                // Cena.
                elem.WartoscOst = 1;
                elem.Wartosc = ((decimal)item.Netto).ToString(_kulturaAngielska);
                return;
            }
            if (item.NettoUnitPrice != null && (decimal)item.NettoUnitPrice > 0m)
            {
                elem.Cena = ((decimal)item.NettoUnitPrice).ToString(_kulturaAngielska);
                return;
            }
            if (item.Brutto != null && (decimal)item.Brutto > 0m || elem.StawkaPod > 0)
            {
                elem.WartoscOst = 1;
                elem.Wartosc = DecimalPriceWoVAT((decimal)item.Brutto, elem.StawkaPod / 100m).ToString(_kulturaAngielska);
                return;
            }
            if (item.BruttoUnitPrice != null && item.BruttoUnitPrice.Value != 0m || elem.StawkaPod > 0)
            {
                elem.Cena = DecimalPriceWoVAT((decimal)item.BruttoUnitPrice, elem.StawkaPod / 100m).ToString(_kulturaAngielska);
            }
        }

        /// <summary>
        /// vat is a percent. For example, 123 with vat 23 gives 123 / 1.23 = 100.
        /// </summary>
        private static decimal DecimalPriceWoVAT(decimal price, decimal vat)
        {
            return price / (1m + vat / 100m);
        }

        /// <summary>
        /// vat is a percent. For example, 100 with vat 23 gives 100 × 1.23 = 123.
        /// </summary>
        private static decimal DecimalPriceWithVAT(decimal price, decimal vat)
        {
            return price * (1m + vat / 100m);
        }

        private void SetVATStatus(XLDokumentElemInfo_20220 xLDokumentElemInfo, ProductItem product)
        {
            // A null rate leaves the VAT fields untouched.
            if (product.VatRate == null)
            {
                return;
            }
            // Any rate above zero is treated as taxed. Zero or below takes the status held in
            // _stawkaUproszczoneRozAvista.
            VATStatus vatStatus = ((decimal)product.VatRate > 0m) ? VATStatus.Opodatkowana : _stawkaUproszczoneRozAvista;
            xLDokumentElemInfo.FlagaVAT = _slownikStawekVAT[vatStatus];
            // The rate is stored times 100, so 23 becomes 2300 and 5.5 becomes 550.
            xLDokumentElemInfo.StawkaPod = Convert.ToInt32((decimal)product.VatRate * 100m);
            string kodVat = KodStawki((decimal)product.VatRate, vatStatus);
            // FlagaVAT and StawkaPod are written before this check, so they stay set even when no
            // VAT code is found and an error is reported.
            if (string.IsNullOrEmpty(kodVat))
            {
                string text = Enumerable.FirstOrDefault<string>(new string[]
                {
                        product.Name,
                        product.ProductCode,
                        product.EAN
                }, t => !string.IsNullOrWhiteSpace(t)) ?? "";
                ObsluzBlad(3, string.Format(Tlumacz(OCRXL.FieldAlias.GetValue(2029).ToString()), text), "");
                return;
            }
            xLDokumentElemInfo.Vat = kodVat;
            xLDokumentElemInfo.FlagaVAT = _slownikStawekVAT[vatStatus];
            xLDokumentElemInfo.StawkaPod = Convert.ToInt32((decimal)product.VatRate * 100m);
        }
    }
}
