/*
 * Checks the calculating rules of the import on small inputs, mostly through Erp.Wywolaj with a
 * null target for static members. Prices are split by gross or net, a rate stored times 100
 * derives the other side, VAT amounts are converted by the exchange rate, and VAT flags follow
 * from the status. Other checks cover unit decimal formats, the date window and lookups in a
 * seeded buffer table. Several tests pass the same header or position object from one call to the
 * next, so later calls see what earlier calls set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cdn_api;
using Xunit;

namespace OCRXL.Tests
{
    /// <summary>
    /// The rules of the import path that compute something, reached by reflection: after the OCR
    /// service they run only behind the protected strings.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void Prices_AddAndRemoveVat_SkipAZeroAmount_AndABruttoDocumentTakesTheGrossPriceBeforeTheNet()
        {
            // Worked example: 123 / 1.23 = 100 and 100 * 1.23 = 123 at a rate of 23.
            Assert.Equal(100m, Erp.Wywolaj(null, "DecimalPriceWoVAT", 123m, 23m));
            Assert.Equal(123m, Erp.Wywolaj(null, "DecimalPriceWithVAT", 100m, 23m));

            XLDokumentElemInfo_20220 pozycja = new XLDokumentElemInfo_20220();
            ProductItem towar = new ProductItem { Brutto = new ValueAndStatus(), BruttoUnitPrice = new ValueAndStatus { Value = 61.5m }, NettoUnitPrice = new ValueAndStatus { Value = 50m } };
            // Brutto carries no value, so no total is written. The unit price comes from
            // BruttoUnitPrice (61.5), which wins over NettoUnitPrice (50).
            Erp.Wywolaj(null, "SetProductsPriceByBrutto", pozycja, towar);

            Assert.Equal(61.5m, decimal.Parse(pozycja.Cena));
            Assert.Null(pozycja.Wartosc);

            pozycja = new XLDokumentElemInfo_20220();
            Erp.Wywolaj(null, "SetProductsPriceByNetto", pozycja, new ProductItem { Netto = new ValueAndStatus(), NettoUnitPrice = new ValueAndStatus { Value = 50m } });

            Assert.Equal(50m, decimal.Parse(pozycja.Cena));
            Assert.Null(pozycja.Wartosc);
        }

        [Fact]
        public void Prices_DerivedFromTheOtherSide_TakeTheRateStoredTimes100()
        {
            // StawkaPod 2300 means 23%: a net amount of 100 gives a gross total of 100 * 1.23 =
            // 123.
            XLDokumentElemInfo_20220 pozycja = new XLDokumentElemInfo_20220 { StawkaPod = 2300 };
            Erp.Wywolaj(null, "SetProductsPriceByBrutto", pozycja, new ProductItem { Netto = new ValueAndStatus { Value = 100m } });
            Assert.Equal(123m, decimal.Parse(pozycja.Wartosc));

            pozycja = new XLDokumentElemInfo_20220 { StawkaPod = 2300 };
            // In the other direction, a gross amount of 123 at the same rate gives 123 / 1.23 =
            // 100 net.
            Erp.Wywolaj(null, "SetProductsPriceByNetto", pozycja, new ProductItem { Brutto = new ValueAndStatus { Value = 123m } });
            Assert.Equal(100m, decimal.Parse(pozycja.Wartosc));
        }

        [Fact]
        public void CorrectionSummary_CountsAUnitPriceWithoutItsTotal()
        {
            OCRXL ocr = Erp.Wtyczka();
            XLDokumentNagInfo_20220 naglowek = new XLDokumentNagInfo_20220();
            // Count 1 with unit prices of 12.3 gross and 10 net, but no total on either side; the
            // summary still counts the position.
            ProductItem towar = new ProductItem
            {
                Count = new ValueAndStatus { Value = 1m },
                BruttoUnitPrice = new ValueAndStatus { Value = 12.3m, Status = 1 },
                NettoUnitPrice = new ValueAndStatus { Value = 10m }
            };

            Erp.Wywolaj(ocr, "SummarizeCorrectionImport", naglowek, new List<ProductItem> { towar });

            Assert.Equal("Import korygujący zakończony.", naglowek.NB);
        }

        [Fact]
        public void BufferDocuments_AreReadFromTheDerivedTable_AndOnlyAFoundOneIsReportedAsImported()
        {
            // The inner single quotes keep FV/1, the tresc text and the guid as text when bound.
            // Without them the shell would store '0' as a number. The same @typ fills both BUF_Typ
            // and buf_doktyp.
            Erp.Baza("CREATE TABLE DokumentyBufor (BUF_ID INTEGER, BUF_DokumentMigracja INTEGER, BUF_NumerOryginalny TEXT, BUF_KNTNumer INTEGER,"
                    + " BUF_KNTTyp INTEGER, BUF_Typ INTEGER, tresc TEXT, buf_DokumentMigShortGUID TEXT, buf_doktyp INTEGER);",
                ".parameter set @id 3", ".parameter set @migracja 1", ".parameter set @numer \"'FV/1'\"", ".parameter set @kontrahent 5",
                ".parameter set @kntTyp 1521", ".parameter set @typ 6", ".parameter set @tresc \"'7;864'\"", ".parameter set @guid \"'0'\"",
                "INSERT INTO DokumentyBufor VALUES (@id, @migracja, @numer, @kontrahent, @kntTyp, @typ, @tresc, @guid, @typ);");
            OCRXL ocr = Erp.Wtyczka();

            // The lookup for 864 and number FV/1 returns the tresc column of the matching row as
            // it is stored.
            Assert.Equal("7;864", Erp.Wywolaj(ocr, "FindBufferDocument", null, 864, 0, "FV/1", "Firma"));

            // Only the number and contractor pair FV/1 and 5 matches the seeded row, so FV/2
            // raises no message.
            Erp.Wywolaj(ocr, "CheckDocumentAlreadyImported", new XLDokumentNagInfo_20220 { DokumentObcy = "FV/2", KntNumer = 5 });
            Assert.Empty(Erp.Komunikaty);
            Erp.Wywolaj(ocr, "CheckDocumentAlreadyImported", new XLDokumentNagInfo_20220 { DokumentObcy = "FV/1", KntNumer = 5 });
            Assert.Equal("3: Wybrany dokument FV/1 został już wcześniej zaimportowany.", Assert.Single(Erp.Komunikaty));
        }

        [Fact]
        public void VatAmounts_InTheErpsCurrencyGoThroughTheRate_AndInAnotherStayAsRecognised()
        {
            OCRXL ocr = Erp.Wtyczka();
            VatPosition vat = new VatPosition { VatRate = 23m, Subtotal = 1000m, Vat = 230m, total = 1230m };
            XLDokumentNagInfo_20220 naglowek = new XLDokumentNagInfo_20220 { NB = "PLN" };
            RecognizedElements elementy = new RecognizedElements { Currency = "PLN", CurrencyExchange = new CurrencyExchange { Rate = 4.25m } };
            // SetCurrency fills the header from the recognised elements, including the rate 4.25,
            // before the amounts are worked out.
            Erp.Wywolaj(ocr, "SetCurrency", naglowek, elementy);
            XLVatInfo_20220 linia = new XLVatInfo_20220();

            Erp.Wywolaj(ocr, "WyznaczKwotyXlVat", naglowek, linia, vat);

            // Converted: 1000 * 4.25 = 4250 and 230 * 4.25 = 977.50.
            Assert.Equal(4250m, decimal.Parse(linia.Wartosc));
            Assert.Equal(977.50m, decimal.Parse(linia.WartoscVat));

            // The same line is reused. Once the header's currency is EUR, the recognised 1000 and
            // 230 are copied unchanged.
            naglowek.Waluta = "EUR";
            Erp.Wywolaj(ocr, "WyznaczKwotyXlVat", naglowek, linia, vat);

            Assert.Equal(1000m, decimal.Parse(linia.Wartosc));
            Assert.Equal(230m, decimal.Parse(linia.WartoscVat));
        }

        [Fact]
        public void VatLines_WithAZeroRateTakeTheFlagOfTheirStatus()
        {
            Environment.SetEnvironmentVariable("CDN_BAZA", null);
            OCRXL ocr = Erp.Wtyczka();
            // The flag is set directly on the instance, and CDN_BAZA is cleared first, so the VAT
            // entry path does not depend on the environment.
            Erp.Ustaw(ocr, "_czyAvista", true);
            List<VatPosition> pozycje = new[] { VATStatus.Opodatkowana, VATStatus.Zwolniona, VATStatus.NiePodlega }
                .Select(s => new VatPosition { VatStatus = (int)s }).ToList();

            Erp.Wywolaj(ocr, "UtworzWpisVat", pozycje, 1, 1, new XLDokumentNagInfo_20220 { Waluta = "EUR" });

            // Each position reaches the API as one XLVatInfo_20220 in list order: taxed gives 1,
            // exempt gives 0, and not subject gives 2.
            Assert.Equal(new[] { 1, 0, 2 }, Erp.WywolaniaApi.Cast<XLVatInfo_20220>().Select(v => v.FlagaVat));
        }

        [Fact]
        public void UnitDecimals_AreRaisedToTheCountsScale_NeverLowered()
        {
            OCRXL ocr = Erp.Wtyczka();
            XLDokumentElemInfo_20220 pozycja = new XLDokumentElemInfo_20220 { JmFormat = -1 };
            // A negative format is reset to 0 instead of being raised to the scale of 2.125.
            Erp.Wywolaj(ocr, "ConvertDecimalToProperFormat", pozycja, 2.125m);
            Assert.Equal(0, pozycja.JmFormat);

            pozycja.JmFormat = 2;
            // 2.125 has scale 3, so a format of 2 is raised to 3.
            Erp.Wywolaj(ocr, "ConvertDecimalToProperFormat", pozycja, 2.125m);
            Assert.Equal(3, pozycja.JmFormat);

            // C# decimal keeps trailing zeros, so 2.500m also has scale 3 and the format stays 3.
            Erp.Wywolaj(ocr, "ConvertDecimalToProperFormat", pozycja, 2.500m);
            Assert.Equal(3, pozycja.JmFormat);
        }

        [Fact]
        public void DocumentDate_CountsInTheCurrentAndThePreviousMonthOnly()
        {
            Func<DateTime, object> biezaca = data => Erp.Wywolaj(null, "IsCurrentOrPreviousMonth", data);

            Assert.Equal(true, biezaca(DateTime.Now));
            Assert.Equal(true, biezaca(DateTime.Now.AddMonths(-1)));
            // Two months back, a year back and the next month are all outside the window, which
            // covers only the current and the previous month.
            Assert.Equal(false, biezaca(DateTime.Now.AddMonths(-2)));
            Assert.Equal(false, biezaca(DateTime.Now.AddYears(-1)));
            Assert.Equal(false, biezaca(DateTime.Now.AddMonths(1)));
        }
    }
}
