using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Comarch.OCR.Model;
using Comarch.OCR.Model.XML;
using Newtonsoft.Json;

namespace OCRXL
{
    public partial class OCRXL : IOCRXL
    {
        /// <summary>
        /// Stores the host's callback as a delegate. _ProcAddr must point to a native function
        /// whose signature matches XLCallbackKomunikaty, or calls through it will corrupt the
        /// stack.
        /// </summary>
        public void UstawCallbackDlaKomunikatow(int _SelfAddr, int _ProcAddr, out int Wynik)
        {
            // All three callback setters write the same _SelfAddr field, so the value from the
            // last setter called is the one used.
            _idSesji = _SelfAddr;
            _wnetrzeKomunikatow = (XLCallbackKomunikaty)Marshal.GetDelegateForFunctionPointer(new IntPtr(_ProcAddr), typeof(XLCallbackKomunikaty));
            Wynik = 0;
        }

        public void UstawCallbackDlaZalacznikow(int _SelfAddr, int _ProcAddr, out int Wynik)
        {
            _idSesji = _SelfAddr;
            _wnetrzeZalacznikow = (XLCallbackZalaczniki)Marshal.GetDelegateForFunctionPointer(new IntPtr(_ProcAddr), typeof(XLCallbackZalaczniki));
            Wynik = 0;
        }

        public void UstawCallbackDlaAPI(int _SelfAddr, int _ProcAddr, out int Wynik)
        {
            _idSesji = _SelfAddr;
            _wnetrzeAPI = (XLCallbackAPI)Marshal.GetDelegateForFunctionPointer(new IntPtr(_ProcAddr), typeof(XLCallbackAPI));
            Wynik = 0;
        }

        /// <summary>
        /// Turns an object into a native string pointer and reads it back with PtrToStringAuto, so
        /// the character width follows the platform default.
        /// </summary>
        private static string Tlumacz(object text)
        {
            return Marshal.PtrToStringAuto(TlumaczPrzezXL(ENLowHRjVSRGkj5k3Iy(text)));
        }

        [ComVisible(false)]
        private int GetInvoices(ref List<Invoice> invoices)
        {
            byte[] array = (byte[])btn55yRiyynLDOxCoMd(_sciezkaDoPlikuDokumentu);
            string inputString = (string)Encrypt(_nrKlienta);
            using (WebRequestHandler webRequestHandler = new WebRequestHandler())
            {
                // Accepts the server certificate only when chain and name validation report no
                // errors at all.
                webRequestHandler.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                using (HttpClient httpClient = new HttpClient(webRequestHandler))
                {
                    httpClient.BaseAddress = new Uri(fwqS4cWacJ);
                    // The request target is relative, resolved against BaseAddress set just above.
                    HttpRequestMessage requestMessage = new HttpRequestMessage((HttpMethod)evh56XRZyrvMYJ0qhg9(), MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14176));
                    OcrRequest ocrRequest = new OcrRequest();
                    c7selURyLlANbolYFaG(ocrRequest, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14204));
                    ocrRequest.Data = array;
                    ocrRequest.ClientNumber = inputString;
                    wvt3eLRGk2RdeDTdIB6(ocrRequest, 1);
                    // A fresh GUID per call, so two requests for the same file carry different
                    // invoice identifiers.
                    ocrRequest.InvoiceGuid = Guid.NewGuid().ToString();
                    IEfYFARQLyOBo94yVcA(ocrRequest, qKItQSldplwS9Rfv5iO(_sciezkaDoPlikuDokumentu));
                    fnXFlgRVSltRKH51B6b(ocrRequest, 3);
                    Ol4i6DRejPE1hfsAeGP(ocrRequest, 2);
                    ocrRequest.ReturnData = 1;
                    ocrRequest.BarCodeRecognition = 0;
                    CWQmmBRrq3bJpSBMg01(ocrRequest, 0);
                    ObsluzBlad(2, (string)O6ktu3lfMdyt5x9G3Bh(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14212)), qKItQSldplwS9Rfv5iO(_sciezkaDoPlikuDokumentu)), "");
                    string json = (string)ycDWpqR5nwJm7pTZWOn(ocrRequest);
                    requestMessage.Content = new StringContent(json, _kodowaniePolskie, (string)MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14294));
                    // The client timeout is 60 seconds. GetXml waits up to 3,600,000 ms, which is
                    // one hour, on the same service.
                    t89BplRLNdd5fSh7FdF(httpClient, IblpCqRSvwy1dUrj3WK(60d));
                    // Blocks on .Result. If the host calls this from a thread with a
                    // synchronization context that the continuation needs, the call can deadlock.
                    // A failed request surfaces as AggregateException.
                    OcrResponse ocrResponse = JsonConvert.DeserializeObject<OcrResponse>(((HttpContent)Gq03ZORcwwN5awbiMY7(httpClient.SendAsync(requestMessage).Result)).ReadAsStringAsync().Result);
                    // Returns 1 without touching invoices when the service reports a status other
                    // than 1 or 2. The caller keeps whatever list it passed in.
                    if (!CheckResponse(ocrResponse))
                    {
                        return 1;
                    }
                    ExportFormat2Response exportFormat2Response = JsonConvert.DeserializeObject<ExportFormat2Response>((string)lBIoalRF8Re33fGPCnY(ocrResponse));
                    invoices = exportFormat2Response.Invoices;
                }
            }
            return 0;
        }

        [ComVisible(false)]
        private bool CheckResponse(OcrResponse response)
        {
            // Status 1 and 2 count as success, and status 2 is reported at level 4 rather than 2.
            // Any other value is treated as failure.
            int status = UDFRgsb7BdnmYxhca24(response);
            if (status == 1)
            {
                // The bracketed part is added only when the extra response field is non-empty.
                // Otherwise an empty string is passed in its place.
                ObsluzBlad(2, (string)AE5uhpR31N3cgcII47B(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14330)), JuBLQvbaqu6TaHgyKZp(response), Bm1f0IblZ1T8Pa3RKjO(response), DjyUB4lrH5DM0jcqw50(f1BH81bRlox27XwrIZg(response)) ? "" : WWFmIlloPXPJe3KhVuk(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3384), f1BH81bRlox27XwrIZg(response), MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3390))), "");
                return true;
            }
            if (status == 2)
            {
                ObsluzBlad(4, string.Format((string)Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14354)), (object)response.Message, Bm1f0IblZ1T8Pa3RKjO(response), (object)(DjyUB4lrH5DM0jcqw50(f1BH81bRlox27XwrIZg(response)) ? "" : string.Concat((string)MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3384), (string)f1BH81bRlox27XwrIZg(response), (string)MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3390)))), "");
                return true;
            }
            ObsluzBlad(4, (string)AE5uhpR31N3cgcII47B(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14464)), JuBLQvbaqu6TaHgyKZp(response), Bm1f0IblZ1T8Pa3RKjO(response), DjyUB4lrH5DM0jcqw50(f1BH81bRlox27XwrIZg(response)) ? "" : WWFmIlloPXPJe3KhVuk(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3384), f1BH81bRlox27XwrIZg(response), MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3390))), "");
            return false;
        }

        [ComVisible(false)]
        private int GetXml(out string xml)
        {
            byte[] array = (byte[])btn55yRiyynLDOxCoMd(_sciezkaDoPlikuDokumentu);
            string inputString = (string)Encrypt(_nrKlienta);
            OcrRequest ocrRequest = new OcrRequest();
            c7selURyLlANbolYFaG(ocrRequest, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14204));
            GTP6XybbCwSgHlvdeFu(ocrRequest, array);
            H7oA2obJLcdqhnw9DdS(ocrRequest, inputString);
            wvt3eLRGk2RdeDTdIB6(ocrRequest, 1);
            QIX8VIb8X5RAF1CoGo8(ocrRequest, ajYAp9bEf1qZBUZysUZ().ToString());
            IEfYFARQLyOBo94yVcA(ocrRequest, System.IO.Path.GetFileName(_sciezkaDoPlikuDokumentu));
            fnXFlgRVSltRKH51B6b(ocrRequest, 3);
            ObsluzBlad(2, (string)O6ktu3lfMdyt5x9G3Bh(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14212)), (string)qKItQSldplwS9Rfv5iO(_sciezkaDoPlikuDokumentu)), "");
            string json = (string)ycDWpqR5nwJm7pTZWOn(ocrRequest);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create((string)pkJvOolwwbZmxf21Jd1(fwqS4cWacJ, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14176)));
            httpWebRequest.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            a3WkAsbANxDmDeRmkeG(httpWebRequest, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14558));
            Bn7KdNb1L7bAmQdN4KD(httpWebRequest, (string)MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14294));
            f8MUDcbu1SNpLupDruv(httpWebRequest, 3600000);
            // The request body is written synchronously through the awaited stream. Disposing the
            // writer closes the stream before GetResponse is called.
            using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStreamAsync().GetAwaiter().GetResult(), _kodowaniePolskie))
            {
                UAwntfbMntQcxqWyC2w(streamWriter, json);
                zgpbmUbwWLIevpHlbsu(streamWriter);
            }
            // GetResponse throws WebException on HTTP error codes, so CheckResponse only sees
            // responses that arrived with a success status.
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            string result;
            using (StreamReader streamReader = new StreamReader((Stream)R4tk0qb940xQl9jgmjP(httpWebResponse), _kodowaniePolskie))
            {
                result = (string)TKmTrbbWAOxHX5aKulk(streamReader);
            }
            OcrResponse ocrResponse = JsonConvert.DeserializeObject<OcrResponse>(result);
            if (!CheckResponse(ocrResponse))
            {
                // On failure, xml holds the message followed by UriToDownload between the two
                // marker strings, not an XML document.
                xml = (string)O9kM1MbgNgX5qxFAdEK(JuBLQvbaqu6TaHgyKZp(ocrResponse), MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3384), ocrResponse.UriToDownload, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3390));
                return 1;
            }
            string text;
            // A PDF is embedded as its raw bytes in Base64. Any other file is loaded as an image
            // and rotated according to its EXIF orientation before encoding.
            if (Comarch.OCR.Model.DataProcessor.IsPdf(_sciezkaDoPlikuDokumentu))
            {
                text = System.Convert.ToBase64String(File.ReadAllBytes(_sciezkaDoPlikuDokumentu));
            }
            else
            {
                // Image.FromFile keeps the file locked until the image is disposed.
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(_sciezkaDoPlikuDokumentu))
                {
                    text = (string)ucYq2pbPwmDTlyDQX4s(Comarch.OCR.Model.ImageManager.ExifRotate(image));
                }
            }
            ROOT rOOT = XMLEditor.AddBinaryData((string)lBIoalRF8Re33fGPCnY(ocrResponse), ocrRequest, text);
            xml = (string)CjGXIWbpj0L43QjipgB(rOOT, typeof(ROOT));
            // Writes the resulting XML out to a location built from two fields.
            xGtq3QbCpJ6DD8SfUHE(xml, E5UiUVl90TDLLU4FXDn(_katalogWynikowy, _plikWynikowy));
            return 0;
        }

        [ComVisible(false)]
        private static byte[] ToBytes(object value)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                Ym8nV6b2caKZ8IlVnuq(value, memoryStream, oZhU0kbdTtcJQPeZj2F());
                return (byte[])JpCh0RbfFIcqgQVmoby(memoryStream);
            }
        }

        [ComVisible(false)]
        private static string Encrypt(object text)
        {
            string keyXml = (string)J3owmxbqhKj9anZFR2N();
            using (RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider())
            {
                using (RNGCryptoServiceProvider rNGCryptoServiceProvider = new RNGCryptoServiceProvider())
                {
                    // The 53-byte buffer is filled with random bytes, then overwritten from index
                    // 0 with the ASCII text. The text must fit in 53 bytes or the copy throws, and
                    // any bytes after the text stay random.
                    byte[] array = new byte[53];
                    byte[] bytes = Encoding.ASCII.GetBytes((string)O6ktu3lfMdyt5x9G3Bh(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14570), text));
                    wsExF9bTl8mxWNaBGcd(rNGCryptoServiceProvider, array);
                    x8FonjbxZy1qH0V67AC(bytes, array, 0);
                    rSACryptoServiceProvider.FromXmlString(keyXml);
                    // Encrypts with OAEP padding. Random padding makes each output differ even for
                    // the same input text.
                    text = ucYq2pbPwmDTlyDQX4s(TsTraebtMHhfLUktoHg(rSACryptoServiceProvider, array, true));
                }
            }
            return (string)text;
        }
    }
}
