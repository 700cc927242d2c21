using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OCRXL.Tests
{
    /// <summary>
    /// Plays the ERP's part for the tests: hands the plug-in its callbacks as function pointers
    /// (static methods, whose wrappers Mono keeps at 32-bit addresses), keeps what they were given,
    /// and makes the ERP's SQLite database from the shipped schema.
    /// </summary>
    internal static class Erp
    {
        public static readonly List<string> Komunikaty = new List<string>();

        public static readonly List<object> WywolaniaApi = new List<object>();

        private static readonly OCRXL.XLCallbackKomunikaty KomunikatyErp = Komunikat;

        private static readonly OCRXL.XLCallbackAPI ApiErp = FunkcjaApi;

        public static OCRXL Wtyczka()
        {
            Komunikaty.Clear();
            WywolaniaApi.Clear();
            OCRXL ocr = new OCRXL();
            ocr.UstawCallbackDlaKomunikatow(7, Marshal.GetFunctionPointerForDelegate(KomunikatyErp).ToInt32(), out _);
            ocr.UstawCallbackDlaAPI(7, Marshal.GetFunctionPointerForDelegate(ApiErp).ToInt32(), out _);
            return ocr;
        }

        private static void Komunikat(int self, int status, string tresc, string gid)
        {
            Komunikaty.Add(status + ": " + tresc);
        }

        private static int FunkcjaApi(int self, FunkcjeAPI funkcja, IntPtr struktura, IntPtr struktura2, ref int obiekt)
        {
            if (funkcja == FunkcjeAPI.NowyRachunek)
                WywolaniaApi.Add(Marshal.PtrToStructure<cdn_api.XLNowyRachunekInfo_20220>(struktura));
            else if (funkcja == FunkcjeAPI.DodajVat)
                WywolaniaApi.Add(Marshal.PtrToStructure<cdn_api.XLVatInfo_20220>(struktura));
            return 0;
        }

        /// <summary>
        /// A new database from stubs/schema.sql, with the rows given as SQL and its parameters, made
        /// by the sqlite3 shell; CDN_BAZA points the cdn_tool stand-in at it.
        /// </summary>
        public static void Baza(params string[] poleceniaIParametry)
        {
            string plik = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            string schemat = Path.Combine(Path.GetDirectoryName(typeof(Erp).Assembly.Location), "../../../../../stubs/schema.sql");
            ProcessStartInfo start = new ProcessStartInfo("sqlite3", "\"" + plik + "\"") { RedirectStandardInput = true, UseShellExecute = false };
            using (Process sqlite = Process.Start(start))
            {
                sqlite.StandardInput.WriteLine(File.ReadAllText(schemat));
                foreach (string linia in poleceniaIParametry)
                    sqlite.StandardInput.WriteLine(linia);
                sqlite.StandardInput.Close();
                sqlite.WaitForExit();
                Assert.Equal(0, sqlite.ExitCode);
            }
            Environment.SetEnvironmentVariable("CDN_BAZA", plik);
        }

        public static object Wywolaj(object obiekt, string metoda, params object[] argumenty)
        {
            try
            {
                return typeof(OCRXL).GetMethod(metoda, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(obiekt, argumenty);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static void Ustaw(object obiekt, string pole, object wartosc)
        {
            typeof(OCRXL).GetField(pole, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(obiekt, wartosc);
        }
    }
}
