// Plays the ERP's part: creates the OCR plug-in, hands in its three callbacks as function pointers,
// runs the job that the arguments name and prints what comes back.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Comarch.OCR.Model.XML;

namespace OCRXL.Example
{
    public static class Program
    {
        // The ERP hands its functions in as 32-bit addresses: static methods give Mono's wrappers
        // such addresses, where a lambda's closed delegate would not.
        private static readonly OCRXL.XLCallbackKomunikaty Komunikaty = Komunikat;

        /// <summary>
        /// These delegates live in static readonly fields so each stays reachable for the whole
        /// run. A pointer from Marshal.GetFunctionPointerForDelegate stops being valid once its
        /// delegate is collected.
        /// </summary>
        private static readonly OCRXL.XLCallbackZalaczniki Zalaczniki = Zalacznik;

        private static readonly OCRXL.XLCallbackAPI Api = FunkcjaApi;

        private static void Komunikat(int self, int status, string tresc, string gid)
        {
            Console.WriteLine("Komunikat [{0}]: {1} {2}", status, tresc, gid);
        }

        private static void Zalacznik(int self, string sciezka, string nazwa, string gid)
        {
            Console.WriteLine("Załącznik: {0} ({1}) dla {2}", sciezka, nazwa, gid);
        }

        // A plain stand-in for the ERP's API functions: it accepts every call.
        private static int FunkcjaApi(int self, FunkcjeAPI funkcja, IntPtr struktura, IntPtr struktura2, ref int obiekt)
        {
            Console.WriteLine("API: {0}", funkcja);
            return 0;
        }

        public static int Main(string[] args)
        {
            // All three callbacks are registered before any command runs, so messages, attachments
            // and API calls raised during the job reach the handlers above. The out result of each
            // registration is discarded.
            OCRXL ocr = new OCRXL();
            ocr.UstawCallbackDlaKomunikatow(1, Wskaznik(Komunikaty), out _);
            ocr.UstawCallbackDlaZalacznikow(1, Wskaznik(Zalaczniki), out _);
            ocr.UstawCallbackDlaAPI(1, Wskaznik(Api), out _);
            int wynik;
            try
            {
                // With no arguments the switch gets an empty string, which falls to the default
                // branch: usage text and exit code 2.
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "installed":
                        ocr.CzyZainstalowano(out wynik);
                        break;
                    case "recognize":
                        // Needs args[1] to args[4]; with fewer, indexing throws and the catch
                        // below returns 1. The items flag is true only when a sixth argument is
                        // exactly "items".
                        ocr.RozpoznajDokument(args[1], args[2], args[3], args[4], args.Length > 5 && args[5] == "items", false, false, out wynik, 0);
                        break;
                    case "pages":
                        ocr.SprawdzIloscStron(args[1], false, out wynik);
                        break;
                    case "settings":
                        // The settings and ocr-path commands return 0 straight away, so no Wynik
                        // line is printed for them.
                        Console.WriteLine("AddUnrecognizedProduct: {0}", ocr.AddUnrecognizedProduct);
                        Console.WriteLine("NumberGrpWhichToAddUnrecognizedProduct: {0}", ocr.NumberGrpWhichToAddUnrecognizedProduct);
                        return 0;
                    case "ocr-path":
                        Console.WriteLine("OCRInstalledPath: \"{0}\"", ocr.OCRInstalledPath());
                        return 0;
                    case "attach":
                        // A fresh GUID is made on every run. Only the file name, without its
                        // folder, goes into the request, and the scan's bytes go in as Base64.
                        OcrRequest zadanie = new OcrRequest { InvoiceGuid = Guid.NewGuid().ToString(), Filename = Path.GetFileName(args[2]) };
                        ROOT dokument = XMLEditor.AddBinaryData(File.ReadAllText(args[1]), zadanie, Convert.ToBase64String(File.ReadAllBytes(args[2])));
                        new XmlSerializer(typeof(ROOT)).Serialize(Console.Out, dokument);
                        Console.WriteLine();
                        return 0;
                    default:
                        Console.WriteLine("Użycie: installed | recognize <skan> <plik-wynikowy> <klucz> <rejestr> [items] | pages <klucz> | settings | ocr-path | attach <plik-xml> <skan>");
                        return 2;
                }
            }
            catch (Exception ex)
            {
                // Exit codes are 0 on success, 1 for any exception, including too few arguments or
                // a missing file, and 2 for an unknown command.
                Console.WriteLine("Błąd: {0}", ex);
                return 1;
            }
            // Reached only from installed, recognize and pages, the commands that fill wynik
            // through their out argument.
            Console.WriteLine("Wynik: {0}", wynik);
            return 0;
        }

        private static int Wskaznik(Delegate funkcja)
        {
            // Turns the delegate's unmanaged entry point into the int that the plug-in's setters
            // take.
            return Marshal.GetFunctionPointerForDelegate(funkcja).ToInt32();
        }
    }
}
