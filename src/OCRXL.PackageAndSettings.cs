/*
 * Queries a remote server for notifications and the licence package status, and reads numeric
 * settings from the Konfiguracja table. CheckLicense sends the encrypted client number through
 * PostRequest, reports the outcome through ObsluzBlad and returns 0 on success or 1 on error. The
 * two properties load their setting on first access and keep it in a nullable field.
 */
using cdn_api;
using Comarch.OCR.Model;
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace OCRXL
{
    public partial class OCRXL : IOCRXL
    {
        [ComVisible(false)]
        private static string GetInfo()
        {
            // The POST goes out with no body; the timeout of 3600000 ms is one hour.
            WebRequest webRequest = (HttpWebRequest)WebRequest.Create(_adresSerwera + Util.GetNotificationsDetailsMethodName);
            webRequest.Method = "POST";
            webRequest.Timeout = 3600000;
            using (WebResponse webResponse = webRequest.GetResponse())
            using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), _kodowaniePolskie))
            {
                string result = streamReader.ReadToEnd();
                // The body is itself a JSON string literal, so deserializing removes the
                // surrounding quotes and escapes.
                return JsonConvert.DeserializeObject<string>(result);
            }
        }

        [ComVisible(false)]
        private int CheckLicense(bool writeResults = false)
        {
            var webRequestHandler = new WebRequestHandler();
            using (HttpClient client = new HttpClient(webRequestHandler))
            {

                client.BaseAddress = new Uri(_adresSerwera);
                // BaseAddress has to be set first, because PostRequest builds its message from a
                // relative method name.
                PackageResponse response = PostRequest(Encrypt(_nrKlienta), client);
                if (string.IsNullOrWhiteSpace((response.ErrorMessage)))
                {
                    if (writeResults)
                    {
                        ObsluzBlad(2, string.Format(Tlumacz(Util.SuccesfullLicenseVerification), response.ToString()), String.Empty);
                    }
                    else
                    {
                        // Without writeResults, the message also states whether the package is
                        // active.
                        ObsluzBlad(2, string.Format(Tlumacz(Util.LicenseStatusInfo), response.IsActivePackage ? Util.ActivePackage : Util.InactivePackage, response.ToString()), String.Empty);
                    }
                    return 0;
                }
                else
                {
                    // The error path uses the same format text as success, but with code 4 and the
                    // error message in place of the response.
                    ObsluzBlad(4, String.Format(Tlumacz(Util.SuccesfullLicenseVerification), response.ErrorMessage), String.Empty);
                    return 1;
                }
            }
        }

        private static PackageResponse PostRequest(string clientNumber, HttpClient client)
        {
            using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, Util.CheckPackageMethodName))
            {

                PackageRequest packageRequest = new PackageRequest();
                packageRequest.ClientNumber = clientNumber;
                // Source is always sent as 3.
                packageRequest.Source = 3;
                string req = JsonConvert.SerializeObject(packageRequest);
                message.Content = new StringContent(req, _kodowaniePolskie, "application/json");

                // Reading .Result blocks the calling thread until the request and the body read
                // finish.
                HttpResponseMessage responseMessage = client.SendAsync(message).Result;
                string response = responseMessage.Content.ReadAsStringAsync().Result;
                return JsonConvert.DeserializeObject<PackageResponse>(response);

            }

        }

        public int? AddUnrecognizedProduct
        {
            get
            {
                // Only a non-null result is kept, so an empty setting is queried again on every
                // access.
                if (!_dodawajKartyTowarow.HasValue)
                {
                    _dodawajKartyTowarow = SprawdzNumerKonfiguracji(KonfigNumer.DodawajKartyTowarow);
                }
                return _dodawajKartyTowarow;
            }
        }

        public int? NumberGrpWhichToAddUnrecognizedProduct
        {
            get
            {
                if (!_numerGrupyTowarow.HasValue)
                {
                    _numerGrupyTowarow = SprawdzNumerKonfiguracji(KonfigNumer.NumerGrupyTowarow);
                }
                return _numerGrupyTowarow;
            }
        }

        private static string ReadConfig(KonfigNumer num)
        {
            string configNumber;
            // The enum is cast to its integer and appended to the query text.
            ExecSQL_String("SELECT Z_Wartosc FROM Konfiguracja WHERE Z_Numer=" + (int)num, out configNumber, (byte)0);
            return configNumber;
        }

        private static int? SprawdzNumerKonfiguracji(KonfigNumer num)
        {
            string configNumber = ReadConfig(num);
            if (string.IsNullOrWhiteSpace(configNumber))
            {
                return null;
            }
            int result;
            // A failed parse leaves result at 0, so a non-numeric value such as "abc" yields 0
            // rather than null.
            int.TryParse(configNumber, out result);
            return result;
        }
    }
}
