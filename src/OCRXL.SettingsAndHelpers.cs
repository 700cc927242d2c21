using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Newtonsoft.Json;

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
        private static readonly string fwqS4cWacJ = Environment.GetEnvironmentVariable("OCRXL_SERWER") ?? "http://127.0.0.1:8080/";

        /// <summary>
        /// The protection runtime's string table; this build holds none of its strings.
        /// </summary>
        private static readonly string[] FieldAlias = new string[0];

        // Items of a correction import whose gross (first) and net (second) amounts have status 1.
        private int oDbS7o1vr2;

        private int zfqSViPHKC;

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

        private static string J3owmxbqhKj9anZFR2N()
        {
            // The service's public key (RSA key XML), from the OCRXL_KLUCZ_SERWERA setting.
            return Environment.GetEnvironmentVariable("OCRXL_KLUCZ_SERWERA");
        }

        private static byte[] btn55yRiyynLDOxCoMd(string sciezka) => File.ReadAllBytes(sciezka);

        private static string qKItQSldplwS9Rfv5iO(string sciezka) => Path.GetFileName(sciezka);

        private static HttpMethod evh56XRZyrvMYJ0qhg9() => HttpMethod.Post;

        private static void c7selURyLlANbolYFaG(OcrRequest request, string value) => request.Language = value;

        private static void GTP6XybbCwSgHlvdeFu(OcrRequest request, byte[] value) => request.Data = value;

        private static void H7oA2obJLcdqhnw9DdS(OcrRequest request, string value) => request.ClientNumber = value;

        private static void QIX8VIb8X5RAF1CoGo8(OcrRequest request, string value) => request.InvoiceGuid = value;

        private static void IEfYFARQLyOBo94yVcA(OcrRequest request, string value) => request.Filename = value;

        private static void fnXFlgRVSltRKH51B6b(OcrRequest request, int value) => request.Source = value;

        private static void Ol4i6DRejPE1hfsAeGP(OcrRequest request, int value) => request.ExportFormat = value;

        private static void wvt3eLRGk2RdeDTdIB6(OcrRequest request, int value) => request.RecognitionLanguageOption = value;

        private static void CWQmmBRrq3bJpSBMg01(OcrRequest request, int value) => request.OneInvoiceFile = value;

        private static string O6ktu3lfMdyt5x9G3Bh(object format, object arg) => string.Format((string)format, arg);

        private static string AE5uhpR31N3cgcII47B(object format, object arg0, object arg1, object arg2) => string.Format((string)format, arg0, arg1, arg2);

        private static string pkJvOolwwbZmxf21Jd1(object a, object b) => string.Concat(a, b);

        private static string WWFmIlloPXPJe3KhVuk(object a, object b, object c) => string.Concat(a, b, c);

        private static string O9kM1MbgNgX5qxFAdEK(object a, object b, object c, object d) => string.Concat(a, b, c, d);

        private static string ycDWpqR5nwJm7pTZWOn(object value) => JsonConvert.SerializeObject(value);

        private static TimeSpan IblpCqRSvwy1dUrj3WK(double sekundy) => TimeSpan.FromSeconds(sekundy);

        private static void t89BplRLNdd5fSh7FdF(HttpClient client, TimeSpan timeout) => client.Timeout = timeout;

        private static HttpContent Gq03ZORcwwN5awbiMY7(HttpResponseMessage response) => response.Content;

        private static string lBIoalRF8Re33fGPCnY(OcrResponse response) => response.ExportString;

        private static int UDFRgsb7BdnmYxhca24(OcrResponse response) => response.Status;

        private static string JuBLQvbaqu6TaHgyKZp(OcrResponse response) => response.Message;

        private static int Bm1f0IblZ1T8Pa3RKjO(OcrResponse response) => response.Code;

        private static string f1BH81bRlox27XwrIZg(OcrResponse response) => response.AdditionalMessage;

        private static bool DjyUB4lrH5DM0jcqw50(string value) => string.IsNullOrEmpty(value);

        private static Guid ajYAp9bEf1qZBUZysUZ() => Guid.NewGuid();

        private static void a3WkAsbANxDmDeRmkeG(HttpWebRequest request, string method) => request.Method = method;

        private static void Bn7KdNb1L7bAmQdN4KD(HttpWebRequest request, string contentType) => request.ContentType = contentType;

        private static void f8MUDcbu1SNpLupDruv(HttpWebRequest request, int timeout) => request.Timeout = timeout;

        private static void UAwntfbMntQcxqWyC2w(StreamWriter writer, string text) => writer.Write(text);

        private static void zgpbmUbwWLIevpHlbsu(StreamWriter writer) => writer.Flush();

        private static Stream R4tk0qb940xQl9jgmjP(HttpWebResponse response) => response.GetResponseStream();

        private static string TKmTrbbWAOxHX5aKulk(StreamReader reader) => reader.ReadToEnd();

        /// <summary>
        /// Base64 of the bytes given, or of an image's bytes.
        /// </summary>
        private static string ucYq2pbPwmDTlyDQX4s(object value) => Convert.ToBase64String(value as byte[] ?? ToBytes(value));

        private static string CjGXIWbpj0L43QjipgB(object value, Type type)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(type).Serialize(writer, value);
                return writer.ToString();
            }
        }

        private static string E5UiUVl90TDLLU4FXDn(string katalog, string plik) => Path.Combine(katalog, plik);

        private static void xGtq3QbCpJ6DD8SfUHE(string text, string sciezka) => File.WriteAllText(sciezka, text);

        private static void Ym8nV6b2caKZ8IlVnuq(object image, Stream stream, ImageFormat format) => ((Image)image).Save(stream, format);

        private static ImageFormat oZhU0kbdTtcJQPeZj2F() => ImageFormat.Jpeg;

        private static byte[] JpCh0RbfFIcqgQVmoby(MemoryStream stream) => stream.ToArray();

        private static void wsExF9bTl8mxWNaBGcd(RNGCryptoServiceProvider generator, byte[] data) => generator.GetBytes(data);

        private static void x8FonjbxZy1qH0V67AC(byte[] source, byte[] target, int index) => source.CopyTo(target, index);

        private static byte[] TsTraebtMHhfLUktoHg(RSACryptoServiceProvider rsa, byte[] data, bool oaep) => rsa.Encrypt(data, oaep);

        private static IntPtr ENLowHRjVSRGkj5k3Iy(object text) => Marshal.StringToHGlobalAuto(text?.ToString());

        private static Process HdB3NUljvGqfucx0ANH() => Process.GetCurrentProcess();

        private static int NcfkUJlikZCZCxnWsPU(Process process) => process.Id;

        private static string OV1vcIlOK2NLZ8ylvXX(RecognizedElements elements) => elements.BankAccountNumber;

        private static string oj6DqKlhkJVUsh8fft9(RecognizedElements elements) => elements.Currency;

        private static IntPtr MNnPVHlvU1QSFx5EfsO(int size) => Marshal.AllocHGlobal(size);
    }
}
