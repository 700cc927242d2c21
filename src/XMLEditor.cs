/*
 * Parses an XML string into a ROOT object and attaches one file entry to the last purchase VAT
 * register entry. The file is named from that entry's NUMER or, when NUMER is blank, from the
 * request's invoice GUID.
 */
using Comarch.OCR.Model;
using Comarch.OCR.Model.XML;
using Comarch.OCR.Model.XML.ZK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Runtime.InteropServices;


namespace OCRXL
{
    [ComVisible(false)]
    public class XMLEditor
    {
        public static ROOT AddBinaryData(string document, OcrRequest ocrInfo, string customBase64 = null)
        {
            ROOT obj = DataProcessor.DocumentFromString(document);

            List<DOKUMENT_OBD> list = new List<DOKUMENT_OBD>();

            // The name is taken from the last register entry, which throws if the list is empty,
            // and the attachment goes on that entry.
            string accountGuid = obj.REJESTRY_ZAKUPU_VAT.REJESTR_ZAKUPU_VAT.Last().NUMER;

            string withUnderline = "";

            if (!String.IsNullOrWhiteSpace(accountGuid))
            {
                // Each match of four characters, the shortest run up to a hyphen, and four more
                // characters collapses to one hyphen; for example ABCD1234-EFGH5678 becomes -5678.
                withUnderline = Regex.Replace(accountGuid, ".{4}(.*?)-.{4}", "-");
            }

            else
            {
                withUnderline = ocrInfo.InvoiceGuid.ToString();
            }

            DOKUMENT_OBD document_OBD = new DOKUMENT_OBD();

            document_OBD.DON_DEFINICJA_DOKUMENTU_ID = ocrInfo.InvoiceGuid;
            document_OBD.DNP_NAZWA_PLIKU = string.Format("{0}{1}", withUnderline, Path.GetExtension(ocrInfo.Filename));

            document_OBD.DAB_NAZWA_PLIKU = string.Format("{0}{1}", withUnderline, Path.GetExtension(ocrInfo.Filename));
            // Stays null when no base64 is passed.
            document_OBD.DAB_WARTOSC = customBase64;

            list.Add(document_OBD);

            // Replaces any entries already on that register entry, leaving only this one.
            obj.REJESTRY_ZAKUPU_VAT.REJESTR_ZAKUPU_VAT.Last().DOKUMENTY_OBD = list;

            return obj;
        }
    }
}
