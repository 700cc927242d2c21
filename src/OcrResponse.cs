/*
 * Holds the result of an OCR call: exported text, a message, two integer codes, an extra message
 * and a download URI, each read and written directly through its property.
 */
namespace OCRXL
{
  public class OcrResponse
  {
    private string exportString;
    private string message;
    private int code;
    private int status;
    /// <summary>
    /// These two start as empty strings, while ExportString and Message start as null.
    /// </summary>
    private string additionalMessage = string.Empty;
    private string uriToDownload = string.Empty;

    public string ExportString
    {
      get => this.exportString;
      set => this.exportString = value;
    }

    public string Message
    {
      get => this.message;
      set => this.message = value;
    }

    public int Code
    {
      get => this.code;
      set => this.code = value;
    }

    public int Status
    {
      get => this.status;
      set => this.status = value;
    }

    public string AdditionalMessage
    {
      get => this.additionalMessage;
      set => this.additionalMessage = value;
    }

    public string UriToDownload
    {
      get => this.uriToDownload;
      set => this.uriToDownload = value;
    }
  }
}
