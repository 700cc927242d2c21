/*
 * Holds the same client number, NIP, source and language fields as OcrRequest, with no file data
 * or options and no default values.
 */
namespace OCRXL
{
  public class PackageRequest
  {
    private string clientNumber;
    private string nipNumber;
    private int source;
    private string language;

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
  }
}
