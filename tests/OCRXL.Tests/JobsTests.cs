/*
 * Drives the plugin's outward jobs through the shared Erp test helper: Erp.Baza seeds a database
 * with SQL and sqlite3-style .parameter commands, Erp.Wtyczka gives a plugin instance, and
 * Erp.Wywolaj calls non-public members. What the plugin reports lands in Erp.Komunikaty, and what
 * it sends to the API lands in Erp.WywolaniaApi. Each test asserts on those lists or on return
 * values. The static XMLEditor, SplitUlica and SplitNazwa helpers are called directly, with no
 * plugin state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Comarch.OCR.Model.XML;
using Microsoft.Win32;
using Xunit;

namespace OCRXL.Tests
{
    public class JobsTests
    {
        [Fact]
        public void CzyZainstalowano_GivesOne()
        {
            Erp.Wtyczka().CzyZainstalowano(out int wynik);

            Assert.Equal(1, wynik);
        }

        [Fact]
        public void RozpoznajDokument_ReportsThroughTheMessageCallback_WhereItStops()
        {
            OCRXL ocr = Erp.Wtyczka();
            string wyniki = Path.Combine(Path.GetTempPath(), "wynik.xml");

            // The scan path does not exist, so the call fails before any recognition and the
            // failure reaches the message list.
            ocr.RozpoznajDokument(Path.Combine(Path.GetTempPath(), "brak-skanu.pdf"), wyniki, "KLUCZ", "REJ", false, false, false, out int wynik, 1);

            Assert.Equal(1, wynik);
            Assert.Contains(Erp.Komunikaty, k => k.StartsWith("4: ") && k.Contains("FileNotFoundException") && k.Contains("brak-skanu.pdf"));

            // A real file holding only a PDF header gets past the missing-file check, so the run
            // stops at the next step instead.
            string skan = Path.GetTempFileName();
            File.WriteAllText(skan, "%PDF-1.4");
            ocr.RozpoznajDokument(skan, wyniki, "KLUCZ", "REJ", true, false, false, out wynik, 1);

            Assert.Equal(1, wynik);
            Assert.Contains(Erp.Komunikaty, k => k.StartsWith("4: ") && k.Contains("Chroniony napis 14570") && k.Contains("Encrypt"));
        }

        [Fact]
        public void ObrobDane_LogsInFindsTheCurrencyAddsTheAccountThroughTheApi_AndLogsOut()
        {
            // The list row ties id 5 to the code EUR, which is what lets FV/1's currency be found
            // while FV/2's code XXX is not.
            Erp.Baza("CREATE TABLE XW_Lista (XWL_Id INTEGER, XWL_KodMySys TEXT, XWL_PodmiotId INTEGER);",
                ".parameter set @id 5",
                ".parameter set @kod 'EUR'",
                "INSERT INTO XW_Lista VALUES (@id, @kod, 0);");
            OCRXL ocr = Erp.Wtyczka();
            Invoice faktura = new Invoice
            {
                RecognizedElements = new RecognizedElements { DocumentNumber = "FV/1", Currency = "EUR", BankAccountNumber = "PL61109010140000071219812874" },
                SellerContractor = new Contractor { Tin = "5260001246" },
                VatPositions = new List<VatPosition>()
            };
            Invoice bezWaluty = new Invoice { RecognizedElements = new RecognizedElements { DocumentNumber = "FV/2", Currency = "XXX" } };

            // FV/2 comes first in the list, so its missing-currency message is expected at index 0
            // before anything from FV/1.
            Erp.Wywolaj(ocr, "ObrobDane", new List<Invoice> { bezWaluty, faktura }, false);

            Assert.Equal("3: Waluta XXX dla FV/2 nie istnieje w systemie", Erp.Komunikaty[0]);
            // Exactly one API call is expected, and it adds FV/1's bank account in EUR; FV/2
            // produces no API call.
            cdn_api.XLNowyRachunekInfo_20220 rachunek = Assert.IsType<cdn_api.XLNowyRachunekInfo_20220>(Assert.Single(Erp.WywolaniaApi));
            Assert.Equal("PL61109010140000071219812874", rachunek.NrRachunku);
            Assert.Equal("EUR", rachunek.Waluta);
            Assert.Contains(Erp.Komunikaty, k => k.StartsWith("4: OCRXL@NowyDokument: ") && k.Contains("Chroniony napis 14086"));
            // Neither login word appears in any message, so only the document step shows up in the
            // list.
            Assert.DoesNotContain(Erp.Komunikaty, k => k.Contains("Wylogowanie") || k.Contains("Logowanie"));
        }

        [Fact]
        public void SprawdzIloscStron_StopsAtTheProtectedKeyFormat()
        {
            NotSupportedException blad = Assert.Throws<NotSupportedException>(() => Erp.Wtyczka().SprawdzIloscStron("KLUCZ", true, out _));

            Assert.Contains("14570", blad.Message);
        }

        /// <summary>
        /// Two purchase registers; the {0} placeholder fills the NUMER of the second one, which is
        /// the last register.
        /// </summary>
        private const string Rejestry = "<ROOT><REJESTRY_ZAKUPU_VAT>"
            + "<REJESTR_ZAKUPU_VAT><NUMER>FZ/1</NUMER></REJESTR_ZAKUPU_VAT>"
            + "<REJESTR_ZAKUPU_VAT><NUMER>{0}</NUMER></REJESTR_ZAKUPU_VAT>"
            + "</REJESTRY_ZAKUPU_VAT></ROOT>";

        [Fact]
        public void AddBinaryData_AttachesTheScanToTheLastRegister_NamedAfterIt()
        {
            OcrRequest zadanie = new OcrRequest { InvoiceGuid = "guid-1", Filename = "skan.pdf" };

            // Worked example: NUMER "ABCD12-3456XY" and Filename "skan.pdf" give the attachment
            // name "-XY.pdf". The guid becomes the definition id, and "QUJD" becomes the binary
            // value.
            ROOT dokument = XMLEditor.AddBinaryData(string.Format(Rejestry, "ABCD12-3456XY"), zadanie, "QUJD");

            var rejestry = dokument.REJESTRY_ZAKUPU_VAT.REJESTR_ZAKUPU_VAT;
            Assert.Equal(new[] { "FZ/1", "ABCD12-3456XY" }, rejestry.Select(r => r.NUMER));
            // The first register may have no attachment list at all, so null counts as empty.
            Assert.Empty(rejestry[0].DOKUMENTY_OBD ?? new List<Comarch.OCR.Model.XML.ZK.DOKUMENT_OBD>());
            var zalacznik = Assert.Single(rejestry[1].DOKUMENTY_OBD);
            Assert.Equal("guid-1", zalacznik.DON_DEFINICJA_DOKUMENTU_ID);
            Assert.Equal("-XY.pdf", zalacznik.DNP_NAZWA_PLIKU);
            Assert.Equal("-XY.pdf", zalacznik.DAB_NAZWA_PLIKU);
            Assert.Equal("QUJD", zalacznik.DAB_WARTOSC);
        }

        [Fact]
        public void AddBinaryData_NamesAfterTheGuidWhenNumerIsBlank_AndFailsWithoutARegister()
        {
            OcrRequest zadanie = new OcrRequest { InvoiceGuid = "guid-2", Filename = "skan.jpg" };

            // A NUMER of a single space counts as blank, so the name comes from InvoiceGuid plus
            // the extension of Filename.
            ROOT dokument = XMLEditor.AddBinaryData(string.Format(Rejestry, " "), zadanie);

            var zalacznik = Assert.Single(dokument.REJESTRY_ZAKUPU_VAT.REJESTR_ZAKUPU_VAT.Last().DOKUMENTY_OBD);
            Assert.Equal("guid-2.jpg", zalacznik.DNP_NAZWA_PLIKU);
            Assert.Null(zalacznik.DAB_WARTOSC);
            // A register list with no register, or no list at all, leaves nothing to attach to,
            // and the call throws.
            Assert.ThrowsAny<Exception>(() => XMLEditor.AddBinaryData("<ROOT><REJESTRY_ZAKUPU_VAT /></ROOT>", zadanie));
            Assert.ThrowsAny<Exception>(() => XMLEditor.AddBinaryData("<ROOT />", zadanie));
        }

        [Fact]
        public void OCRInstalledPath_ReadsTheEnginesKey_OrGivesEmpty()
        {
            string rejestr = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Mono keeps the registry in files under MONO_REGISTRY_PATH, so a fresh temp directory
            // starts with no key and leaves other runs untouched.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", rejestr);
            OCRXL ocr = Erp.Wtyczka();

            Assert.Equal("", ocr.OCRInstalledPath());

            // The install path is read from LocalMachine under this engine key's InstallPath
            // value.
            using (RegistryKey klucz = Registry.LocalMachine.CreateSubKey("SOFTWARE\\ZENDABEX\\THOR2\\3"))
                klucz.SetValue("InstallPath", "/opt/thor2");

            Assert.Equal("/opt/thor2", ocr.OCRInstalledPath());
        }

        [Fact]
        public void Settings_GiveTheStoredNumber_NullWhenUnset_AndZeroWhenNotANumber()
        {
            // Setting 9853 is stored as '1' and read back as the number 1; setting 9854 has no row
            // yet, so it reads as null.
            Erp.Baza(".parameter set @numer 9853", ".parameter set @wartosc '1'", "INSERT INTO Konfiguracja VALUES (@numer, @wartosc);");
            OCRXL ocr = Erp.Wtyczka();

            Assert.Equal(1, ocr.AddUnrecognizedProduct);
            Assert.Null(ocr.NumberGrpWhichToAddUnrecognizedProduct);

            Erp.Baza(".parameter set @numer 9854", ".parameter set @wartosc 'grupa'", "INSERT INTO Konfiguracja VALUES (@numer, @wartosc);");

            // A fresh instance is taken after the insert. A stored value that is not a number,
            // such as 'grupa', gives 0 rather than null.
            Assert.Equal(0, Erp.Wtyczka().NumberGrpWhichToAddUnrecognizedProduct);
        }

        [Fact]
        public void SplitUlica_FillsTheFirstFieldUnder30_ThenTheSecond_AndDropsTheRest()
        {
            // Each word is added with a trailing space. "Aleja " plus the 20 digits make 27
            // characters, and "Krakowska" would go past 30, so it opens the second field. The
            // 24-digit word does not fit there (10 + 25 = 35) and is dropped, but the later "5 "
            // still fits.
            OCRXL.SplitUlica("Aleja 12345678901234567890 Krakowska 123456789012345678901234 5", out string ulica1, out string ulica2);

            Assert.Equal("Aleja 12345678901234567890 ", ulica1);
            Assert.Equal("Krakowska 5 ", ulica2);
        }

        [Fact]
        public void SplitNazwa_FillsFieldsOf50_50_And250_InOrder()
        {
            string slowo = new string('a', 45);

            // Each 45-letter word plus a space is 46 characters. Two would make 92, so the first,
            // second and third words each land in their own field. The third field allows 250, so
            // "b " joins it.
            OCRXL.SplitNazwa(slowo + " " + slowo + " " + slowo + " b", out string nazwa1, out string nazwa2, out string nazwa3);

            Assert.Equal(slowo + " ", nazwa1);
            Assert.Equal(slowo + " ", nazwa2);
            Assert.Equal(slowo + " b ", nazwa3);
            // A null name gives empty fields rather than throwing.
            OCRXL.SplitNazwa(null, out nazwa1, out _, out _);
            Assert.Equal("", nazwa1);
        }
    }
}
