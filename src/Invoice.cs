/*
 * Holds one invoice: the recognized fields, seller and buyer contractors, VAT positions, pages,
 * product items, an attachment, a barcode, a file URL and an identifier.
 */
using System.Collections.Generic;

namespace OCRXL
{
    public class Invoice
    {
        #region Constructor

        public Invoice()
        {
            // Only ProductItems starts as an empty list that can be added to at once; VatPositions
            // and Pages stay null until assigned.
            this.ProductItems = new List<ProductItem>();
        }

        #endregion

        #region Properites

        public RecognizedElements RecognizedElements { get; set; }
        public Contractor SellerContractor { get; set; }
        public Contractor BuyerContractor { get; set; }
        public List<VatPosition> VatPositions { get; set; }
        public PageProperties PageProperties { get; set; }
        public List<Page> Pages { get; set; }
        public List<ProductItem> ProductItems { get; set; }
        public Attachment Attachment { get; set; }
        public string FileUrl { get; set; }
        public Barcode Barcode { get; set; }
        public string Guid { get; set; }

        #endregion
    }
}
