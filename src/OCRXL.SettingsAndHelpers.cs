using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace OCRXL
{
    public partial class OCRXL : IOCRXL
    {
        /// <summary>
        /// The ERP's own currency.
        /// </summary>
        private const string DomyslnaWaluta = "PLN";

        /// <summary>
        /// The OCR service's base address, from the OCRXL_SERWER setting; this machine by default.
        /// </summary>
        private static readonly string _adresSerwera = Environment.GetEnvironmentVariable("OCRXL_SERWER") ?? "http://127.0.0.1:8080/";

        /// <summary>
        /// The protection runtime's string table; this build holds none of its strings.
        /// </summary>
        private static readonly string[] FieldAlias = new string[0];

        // Items of a correction import whose gross (first) and net (second) amounts have status 1.
        private int _liczbaPozycjiBrutto;

        private int _liczbaPozycjiNetto;

        static OCRXL()
        {
            ProtectionRuntime.RuntimeGuard.Touch();
        }

        private void ZOdbudujPath()
        {
            // The ERP's native libraries lie beside this assembly, which the host's path may lack.
            string katalog = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Environment.SetEnvironmentVariable("PATH", katalog + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        private static void PobierzNumerDokumentu(cdn_api.XLNumerDokumentuInfo_20220 info)
        {
            cdn_api.cdn_api.XLPobierzNumerDokumentu(info);
        }

        private static string KluczPublicznySerwera()
        {
            // The service's public key (RSA key XML), from the OCRXL_KLUCZ_SERWERA setting.
            return Environment.GetEnvironmentVariable("OCRXL_KLUCZ_SERWERA");
        }

        private static string SerializujDoXml(object value, Type type)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(type).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
