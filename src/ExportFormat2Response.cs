/*
 * Holds the result of an export request: the invoices, a message, a URL, a count of pages left and
 * an identifier.
 */
using System.Collections.Generic;

namespace OCRXL
{
    public class ExportFormat2Response
    {
        #region Constructor

        /// <summary>
        /// Message and Url start empty; Invoices and Guid stay null and NumberOfPagesLeft zero
        /// until assigned.
        /// </summary>
        public ExportFormat2Response()
        {
            this.Message = string.Empty;
            this.Url = string.Empty;
        }

        #endregion

        #region Properites

        public List<Invoice> Invoices { get; set; }
        public string Message { get; set; }
        public string Url { get; set; }
        public int NumberOfPagesLeft { get; set; }
        public string Guid { get; set; }


        #endregion
    }
}
