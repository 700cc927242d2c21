/*
 * Gets input ready for the OCR flow. DataProcessor reads the service's XML export into a ROOT tree
 * and tells PDFs by their first four bytes; ImageManager turns images upright in place; Util holds
 * service paths and message formats. The ROOT, REJESTRY_ZAKUPU_VAT, REJESTR_ZAKUPU_VAT and
 * DOKUMENT_OBD classes give XmlSerializer the XML's shape, with each property mapping to an
 * element of its own name. The XmlElement attribute lets REJESTR_ZAKUPU_VAT elements repeat
 * straight under REJESTRY_ZAKUPU_VAT, while DOKUMENTY_OBD, lacking it, becomes a wrapper around
 * DOKUMENT_OBD elements.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using Comarch.OCR.Model.XML;
using Comarch.OCR.Model.XML.ZK;

namespace Comarch.OCR.Model
{
    public static class DataProcessor
    {
        /// <summary>
        /// Reads the service's XML export into its ROOT element.
        /// </summary>
        public static ROOT DocumentFromString(string document)
        {
            using (StringReader reader = new StringReader(document))
            {
                // XmlSerializer expects a root element named ROOT. It throws
                // InvalidOperationException when the text is not well-formed XML or has another
                // root. The reader is disposed either way.
                return (ROOT)new XmlSerializer(typeof(ROOT)).Deserialize(reader);
            }
        }

        /// <summary>
        /// A file is a PDF when it starts with the "%PDF" signature, whatever its extension.
        /// </summary>
        public static bool IsPdf(string path)
        {
            byte[] naglowek = new byte[4];
            using (FileStream stream = File.OpenRead(path))
            {
                // A file shorter than four bytes makes Read return fewer than 4, so it counts as
                // not a PDF. The file is opened read-only and closed on return.
                return stream.Read(naglowek, 0, 4) == 4 && naglowek[0] == '%' && naglowek[1] == 'P' && naglowek[2] == 'D' && naglowek[3] == 'F';
            }
        }
    }

    public static class ImageManager
    {
        private const int OrientacjaExif = 0x0112;

        /// <summary>
        /// Turns the image upright by its EXIF orientation (1 to 8) and drops the tag, so that it
        /// is not turned twice.
        /// </summary>
        public static Image ExifRotate(Image image)
        {
            // An image with no orientation tag comes back untouched, as the same instance.
            if (System.Array.IndexOf(image.PropertyIdList, OrientacjaExif) < 0)
                return image;
            RotateFlipType[] obroty =
            {
                RotateFlipType.RotateNoneFlipNone, RotateFlipType.RotateNoneFlipX, RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate180FlipX,
                RotateFlipType.Rotate90FlipX, RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate270FlipX, RotateFlipType.Rotate270FlipNone
            };
            int orientacja = image.GetPropertyItem(OrientacjaExif).Value[0];
            if (orientacja >= 1 && orientacja <= 8)
                image.RotateFlip(obroty[orientacja - 1]);
            image.RemovePropertyItem(OrientacjaExif);
            return image;
        }
    }

    public static class Util
    {
        public const string CheckPackageMethodName = "api/Package/Check";
        public const string GetNotificationsDetailsMethodName = "api/Notifications/Details";
        public const string SuccesfullLicenseVerification = "Weryfikacja pakietu: {0}";
        public const string LicenseStatusInfo = "Pakiet {0}. {1}";
        public const string ActivePackage = "aktywny";
        public const string InactivePackage = "nieaktywny";
    }
}

namespace Comarch.OCR.Model.XML
{
    public class ROOT
    {
        public REJESTRY_ZAKUPU_VAT REJESTRY_ZAKUPU_VAT { get; set; }
    }
}

namespace Comarch.OCR.Model.XML.ZK
{
    public class REJESTRY_ZAKUPU_VAT
    {
        [XmlElement("REJESTR_ZAKUPU_VAT")]
        public List<REJESTR_ZAKUPU_VAT> REJESTR_ZAKUPU_VAT { get; set; }
    }

    public class REJESTR_ZAKUPU_VAT
    {
        public string NUMER { get; set; }

        public List<DOKUMENT_OBD> DOKUMENTY_OBD { get; set; }
    }

    public class DOKUMENT_OBD
    {
        public string DON_DEFINICJA_DOKUMENTU_ID { get; set; }

        public string DNP_NAZWA_PLIKU { get; set; }

        public string DAB_NAZWA_PLIKU { get; set; }

        public string DAB_WARTOSC { get; set; }
    }
}
