/*
 * Sends a document file to a remote recognition service and turns its reply into invoice objects
 * or an XML result file. It also turns native callback addresses supplied by the host into
 * delegates. GetInvoices and GetXml both read the file at _sciezkaDoPlikuDokumentu, encrypt the
 * client number through Encrypt, post an OcrRequest as JSON to _adresSerwera, and hand the decoded
 * OcrResponse to CheckResponse, which reports the outcome through ObsluzBlad and decides whether
 * to go on. GetXml also embeds the document itself in the XML and writes it to disk. Both return 0
 * on success and 1 when CheckResponse rejects the reply.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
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
        /// Converts the raw function address into an XLCallbackKomunikaty delegate and keeps it in
        /// _wnetrzeKomunikatow; Wynik is set to 0 on every call.
        /// </summary>
        public void UstawCallbackDlaKomunikatow(int _SelfAddr, int _ProcAddr, out int Wynik)
        {
            // All three callback setters write _SelfAddr to the same _adresERP field, so the value
            // from the last setter called is the one used.
            _adresERP = _SelfAddr;
            _wnetrzeKomunikatow = (XLCallbackKomunikaty)Marshal.GetDelegateForFunctionPointer(new IntPtr(_ProcAddr), typeof(XLCallbackKomunikaty));
            Wynik = 0;
        }

        /// <summary>
        /// Same pattern as the message setter, storing an XLCallbackZalaczniki delegate in
        /// _wnetrzeZalacznikow.
        /// </summary>
        public void UstawCallbackDlaZalacznikow(int _SelfAddr, int _ProcAddr, out int Wynik)
        {
            _adresERP = _SelfAddr;
            _wnetrzeZalacznikow = (XLCallbackZalaczniki)Marshal.GetDelegateForFunctionPointer(new IntPtr(_ProcAddr), typeof(XLCallbackZalaczniki));
            Wynik = 0;
        }

        /// <summary>
        /// Same pattern again, storing an XLCallbackAPI delegate in _wnetrzeAPI.
        /// </summary>
        public void UstawCallbackDlaAPI(int _SelfAddr, int _ProcAddr, out int Wynik)
        {
            _adresERP = _SelfAddr;
            _wnetrzeAPI = (XLCallbackAPI)Marshal.GetDelegateForFunctionPointer(new IntPtr(_ProcAddr), typeof(XLCallbackAPI));
            Wynik = 0;
        }

        /// <summary>
        /// Copies the text into unmanaged memory, passes that pointer to TlumaczPrzezXL and reads
        /// the returned pointer back as a string; a null argument yields a null input string.
        /// </summary>
        private static string Tlumacz(object text)
        {
            return Marshal.PtrToStringAuto(TlumaczPrzezXL(Marshal.StringToHGlobalAuto(text?.ToString())));
        }

        /// <summary>
        /// Whole-file request over HttpClient; on success the caller's list reference is replaced
        /// by the parsed invoices, on rejection it is left as passed in.
        /// </summary>
        [ComVisible(false)]
        private int GetInvoices(ref List<Invoice> invoices)
        {
            // The whole file is loaded into memory, and a missing file throws here before any
            // request is made.
            byte[] array = File.ReadAllBytes(_sciezkaDoPlikuDokumentu);
            string clientNumber = Encrypt(_nrKlienta);
            using (WebRequestHandler webRequestHandler = new WebRequestHandler())
            {
                // The connection is accepted only when the TLS check reports no policy errors.
                webRequestHandler.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                using (HttpClient httpClient = new HttpClient(webRequestHandler))
                {
                    httpClient.BaseAddress = new Uri(_adresSerwera);
                    // The relative path is resolved against BaseAddress set just above.
                    HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14176));
                    OcrRequest ocrRequest = new OcrRequest();
                    ocrRequest.Language = MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14204);
                    ocrRequest.Data = array;
                    ocrRequest.ClientNumber = clientNumber;
                    ocrRequest.RecognitionLanguageOption = 1;
                    // A new GUID per call, so sending the same file twice produces two distinct
                    // request identifiers.
                    ocrRequest.InvoiceGuid = Guid.NewGuid().ToString();
                    ocrRequest.Filename = Path.GetFileName(_sciezkaDoPlikuDokumentu);
                    ocrRequest.Source = 3;
                    ocrRequest.ExportFormat = 2;
                    ocrRequest.ReturnData = 1;
                    ocrRequest.BarCodeRecognition = 0;
                    ocrRequest.OneInvoiceFile = 0;
                    // Level-2 message naming the file, sent before the upload starts.
                    ObsluzBlad(2, string.Format(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14212)), Path.GetFileName(_sciezkaDoPlikuDokumentu)), "");
                    string json = JsonConvert.SerializeObject(ocrRequest);
                    requestMessage.Content = new StringContent(json, _kodowaniePolskie, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14294));
                    // Must be set before SendAsync; 60 seconds here against one hour in GetXml.
                    httpClient.Timeout = TimeSpan.FromSeconds(60d);
                    // Blocking on Result means network errors and the timeout surface as an
                    // AggregateException thrown out of this method.
                    OcrResponse ocrResponse = JsonConvert.DeserializeObject<OcrResponse>(httpClient.SendAsync(requestMessage).Result.Content.ReadAsStringAsync().Result);
                    if (!CheckResponse(ocrResponse))
                    {
                        return 1;
                    }
                    // ExportString holds a second JSON document that is parsed on its own into
                    // ExportFormat2Response.
                    ExportFormat2Response exportFormat2Response = JsonConvert.DeserializeObject<ExportFormat2Response>(ocrResponse.ExportString);
                    invoices = exportFormat2Response.Invoices;
                }
            }
            return 0;
        }

        /// <summary>
        /// Status 1 logs at level 2 and returns true; status 2 logs at level 4 yet still returns
        /// true; any other status logs at level 4 and returns false. AdditionalMessage is wrapped
        /// in two fixed fragments and appended only when non-empty, and a null response throws at
        /// response.Status.
        /// </summary>
        [ComVisible(false)]
        private bool CheckResponse(OcrResponse response)
        {
            int status = response.Status;
            if (status == 1)
            {
                ObsluzBlad(2, string.Format(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14330)), response.Message, response.Code, string.IsNullOrEmpty(response.AdditionalMessage) ? "" : string.Concat(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3384), response.AdditionalMessage, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3390))), "");
                return true;
            }
            if (status == 2)
            {
                ObsluzBlad(4, string.Format(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14354)), response.Message, response.Code, string.IsNullOrEmpty(response.AdditionalMessage) ? "" : string.Concat(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3384), response.AdditionalMessage, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3390))), "");
                return true;
            }
            ObsluzBlad(4, string.Format(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14464)), response.Message, response.Code, string.IsNullOrEmpty(response.AdditionalMessage) ? "" : string.Concat(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3384), response.AdditionalMessage, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3390))), "");
            return false;
        }

        /// <summary>
        /// Same request as GetInvoices, minus the export and return settings, but sent through
        /// HttpWebRequest with a one-hour timeout (3600000 ms).
        /// </summary>
        [ComVisible(false)]
        private int GetXml(out string xml)
        {
            byte[] array = File.ReadAllBytes(_sciezkaDoPlikuDokumentu);
            string clientNumber = Encrypt(_nrKlienta);
            OcrRequest ocrRequest = new OcrRequest();
            ocrRequest.Language = MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14204);
            ocrRequest.Data = array;
            ocrRequest.ClientNumber = clientNumber;
            ocrRequest.RecognitionLanguageOption = 1;
            ocrRequest.InvoiceGuid = Guid.NewGuid().ToString();
            ocrRequest.Filename = System.IO.Path.GetFileName(_sciezkaDoPlikuDokumentu);
            ocrRequest.Source = 3;
            ObsluzBlad(2, string.Format(Tlumacz(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14212)), Path.GetFileName(_sciezkaDoPlikuDokumentu)), "");
            string json = JsonConvert.SerializeObject(ocrRequest);
            // The URL is built by plain concatenation, so _adresSerwera must join directly to the
            // path fragment.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(string.Concat(_adresSerwera, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14176)));
            httpWebRequest.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            httpWebRequest.Method = MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14558);
            httpWebRequest.ContentType = MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14294);
            httpWebRequest.Timeout = 3600000;
            // Disposing the writer closes the request stream, which has to happen before
            // GetResponse is called.
            using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStreamAsync().GetAwaiter().GetResult(), _kodowaniePolskie))
            {
                streamWriter.Write(json);
                streamWriter.Flush();
            }
            // GetResponse throws WebException for error HTTP statuses, so those replies never
            // reach CheckResponse.
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            string result;
            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), _kodowaniePolskie))
            {
                result = streamReader.ReadToEnd();
            }
            OcrResponse ocrResponse = JsonConvert.DeserializeObject<OcrResponse>(result);
            if (!CheckResponse(ocrResponse))
            {
                // On rejection xml holds the service message and UriToDownload rather than XML.
                xml = string.Concat(ocrResponse.Message, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3384), ocrResponse.UriToDownload, MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(3390));
                return 1;
            }
            string text;
            // PDFs are embedded byte for byte; any other file is opened as an image, rotated by
            // ExifRotate and re-encoded as JPEG before Base64 encoding.
            if (Comarch.OCR.Model.DataProcessor.IsPdf(_sciezkaDoPlikuDokumentu))
            {
                text = System.Convert.ToBase64String(File.ReadAllBytes(_sciezkaDoPlikuDokumentu));
            }
            else
            {
                // Image.FromFile keeps the file locked until the image is disposed.
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(_sciezkaDoPlikuDokumentu))
                {
                    text = System.Convert.ToBase64String(ToBytes(Comarch.OCR.Model.ImageManager.ExifRotate(image)));
                }
            }
            // Merges the service export, the request and the Base64 document into one ROOT object.
            ROOT root = XMLEditor.AddBinaryData(ocrResponse.ExportString, ocrRequest, text);
            xml = SerializujDoXml(root, typeof(ROOT));
            // Overwrites any existing result file of the same name.
            File.WriteAllText(Path.Combine(_katalogWynikowy, _plikWynikowy), xml);
            return 0;
        }

        /// <summary>
        /// Always encodes as JPEG, whatever format the source image had.
        /// </summary>
        [ComVisible(false)]
        private static byte[] ToBytes(System.Drawing.Image image)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                image.Save(memoryStream, ImageFormat.Jpeg);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// The formatted text is ASCII-encoded and copied over the start of a 53-byte random
        /// buffer, and the whole buffer is RSA-encrypted with OAEP padding under the key from
        /// KluczPublicznySerwera and returned as Base64. A 10-byte formatted text fills indices 0–9
        /// and leaves 43 random bytes after it; text longer than 53 bytes makes CopyTo throw, and
        /// non-ASCII characters become '?'.
        /// </summary>
        [ComVisible(false)]
        private static string Encrypt(string text)
        {
            string keyXml = KluczPublicznySerwera();
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    byte[] array = new byte[53];
                    byte[] bytes = Encoding.ASCII.GetBytes(string.Format(MMLTtiKJ4db6nbPf4U.v4ooYLr6dpL80YoYaR.gKCr5Z5vRf(14570), text));
                    // Random bytes are written first so that the copy below overwrites only the
                    // leading part.
                    rng.GetBytes(array);
                    bytes.CopyTo(array, 0);
                    rsa.FromXmlString(keyXml);
                    text = Convert.ToBase64String(rsa.Encrypt(array, true));
                }
            }
            return text;
        }
    }
}
