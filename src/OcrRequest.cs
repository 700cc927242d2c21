/*
 * Carries the parameters of one OCR submission: the file content in Data with its name,
 * identifying strings, and numeric option codes. Every property reads and writes its backing field
 * directly, with no checks or conversion, so nulls, empty arrays and any integer value pass
 * through unchanged. Two fields start with non-default values; all others are null, zero or false
 * until set.
 */
namespace OCRXL
{
  public class OcrRequest
  {
    /// <summary>
    /// Raw file content; the property stores and returns the same array reference, so changes a
    /// caller makes to the array after assigning it are visible through Data.
    /// </summary>
    private byte[] data;
    private string invoiceGuid;
    private string bazaDoc;
    private string bazaZrd;
    private string filename;
    private string clientNumber;
    private string nipNumber;
    /// <summary>
    /// Starts at 1, so a request built without setting RejestrVatTyp still carries 1 rather than 0.
    /// </summary>
    private int rejestrVatTyp = 1;
    private int source;
    private string language;
    /// <summary>
    /// Defaults to true, so an object left untouched reports itself as the last package.
    /// </summary>
    private bool isLastPackage = true;
    /// <summary>
    /// These integer option codes stay at 0 when not assigned.
    /// </summary>
    private int recognitionLanguageOption;
    private int exportFormat;
    private int returnData;
    private int barCodeRecognition;
    private int oneInvoiceFile;

    public byte[] Data
    {
      get => this.data;
      set => this.data = value;
    }

    public string InvoiceGuid
    {
      get => this.invoiceGuid;
      set => this.invoiceGuid = value;
    }

    public string BazaDoc
    {
      get => this.bazaDoc;
      set => this.bazaDoc = value;
    }

    public string BazaZrd
    {
      get => this.bazaZrd;
      set => this.bazaZrd = value;
    }

    public string Filename
    {
      get => this.filename;
      set => this.filename = value;
    }

    public string ClientNumber
    {
      get => this.clientNumber;
      set => this.clientNumber = value;
    }

    public string NipNumber
    {
      get => this.nipNumber;
      set => this.nipNumber = value;
    }

    public int RejestrVatTyp
    {
      get => this.rejestrVatTyp;
      set => this.rejestrVatTyp = value;
    }

    public int Source
    {
      get => this.source;
      set => this.source = value;
    }

    public string Language
    {
      get => this.language;
      set => this.language = value;
    }

    public bool IsLastPackage
    {
      get => this.isLastPackage;
      set => this.isLastPackage = value;
    }

    public int RecognitionLanguageOption
    {
      get => this.recognitionLanguageOption;
      set => this.recognitionLanguageOption = value;
    }

    public int ExportFormat
    {
      get => this.exportFormat;
      set => this.exportFormat = value;
    }

    public int ReturnData
    {
      get => this.returnData;
      set => this.returnData = value;
    }

    /// <summary>
    /// Rozpoznawanie kodu kreskowego w dostarczanych dokumentach; NIE
    /// </summary>
    public int BarCodeRecognition
    {
      get => this.barCodeRecognition;
      set => this.barCodeRecognition = value;
    }

    /// <summary>
    /// Czy należy traktować wgrany plik jako fakturę pojedynczą
    /// </summary>
    public int OneInvoiceFile
    {
      get => this.oneInvoiceFile;
      set => this.oneInvoiceFile = value;
    }
  }
}
