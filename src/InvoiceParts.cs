/*
 * Holds a document's data as plain objects: an exchange rate, a contractor, VAT summary lines,
 * page layout, pages, and product lines whose amounts each pair a decimal with an int status
 * through ValueAndStatus. Every property only reads or writes its private backing field, with no
 * checks or conversion. A new object therefore has null strings and null ValueAndStatus
 * references, 0 for numbers and false for the flag. ValueAndStatus alone adds behaviour: an
 * explicit conversion to decimal that reads a null instance as 0.
 */
namespace OCRXL
{
    /// <summary>
    /// An exchange rate with its multiplier, both 0 until set. Date is kept as a plain string with
    /// no parsing or format check, so any text, or null, is stored as given.
    /// </summary>
    public class CurrencyExchange
    {

        private decimal rate = default;

        private decimal multiplier = default;

        private string date = default;

        public decimal Rate
        {
            get
            {
                return rate;
            }
            set
            {

                rate = value;
            }
        }


        public decimal Multiplier
        {
            get
            {
                return multiplier;
            }
            set
            {

                multiplier = value;
            }
        }


        public string Date
        {
            get
            {
                return date;
            }
            set
            {

                date = value;
            }
        }

        public CurrencyExchange()
        {
            
        }
    }

    /// <summary>
    /// A party to the document with its tax number, name and address parts, all null strings until
    /// set, and a flag that stays false unless set. No property validates, trims or normalises what
    /// it is given.
    /// </summary>
    public class Contractor
    {

        private string tin = default;

        private string companyName = default;

        private string street = default;

        private string streetNumber = default;

        private string apartmentsNumber = default;

        private string postCode = default;

        private string postOffice = default;

        private string city = default;

        private string voivodeship = default;

        private bool activeVatTaxpayer = default;

        public string Tin
        {
            get
            {
                return tin;
            }
            set
            {

                tin = value;
            }
        }


        public string CompanyName
        {
            get
            {
                return companyName;
            }
            set
            {

                companyName = value;
            }
        }


        public string Street
        {
            get
            {
                return street;
            }
            set
            {

                street = value;
            }
        }


        public string StreetNumber
        {
            get
            {
                return streetNumber;
            }
            set
            {

                streetNumber = value;
            }
        }


        public string ApartmentsNumber
        {
            get
            {
                return apartmentsNumber;
            }
            set
            {

                apartmentsNumber = value;
            }
        }


        public string PostCode
        {
            get
            {
                return postCode;
            }
            set
            {

                postCode = value;
            }
        }


        public string PostOffice
        {
            get
            {
                return postOffice;
            }
            set
            {

                postOffice = value;
            }
        }


        public string City
        {
            get
            {
                return city;
            }
            set
            {

                city = value;
            }
        }


        public string Voivodeship
        {
            get
            {
                return voivodeship;
            }
            set
            {

                voivodeship = value;
            }
        }


        public bool ActiveVatTaxpayer
        {
            get
            {
                return activeVatTaxpayer;
            }
            set
            {

                activeVatTaxpayer = value;
            }
        }

        public Contractor()
        {
            
        }
    }

    /// <summary>
    /// One VAT summary line: a rate, an int status, a net subtotal, the VAT and a total, all 0
    /// until set. The property named total reads and writes the totalAmount field. Nothing ties the
    /// three amounts together: each is stored exactly as given.
    /// </summary>
    public class VatPosition
    {

        private decimal vatRate = default;

        private int vatStatus = default;

        private decimal subtotal = default;

        private decimal vat = default;

        private decimal totalAmount = default;

        public decimal VatRate
        {
            get
            {
                return vatRate;
            }
            set
            {

                vatRate = value;
            }
        }


        public int VatStatus
        {
            get
            {
                return vatStatus;
            }
            set
            {

                vatStatus = value;
            }
        }


        public decimal Subtotal
        {
            get
            {
                return subtotal;
            }
            set
            {

                subtotal = value;
            }
        }


        public decimal Vat
        {
            get
            {
                return vat;
            }
            set
            {

                vat = value;
            }
        }


        public decimal total
        {
            get
            {
                return totalAmount;
            }
            set
            {

                totalAmount = value;
            }
        }

        public VatPosition()
        {
            
        }
    }

    /// <summary>
    /// Three ints, the first page number, the document length and the page rotation, each 0 until
    /// set. No range is enforced, so a negative value or an unusual rotation is stored as given.
    /// </summary>
    public class PageProperties
    {

        private int firstPageNumber = default;

        private int documentLength = default;

        private int pageRotation = default;

        public int FirstPageNumber
        {
            get
            {
                return firstPageNumber;
            }
            set
            {

                firstPageNumber = value;
            }
        }


        public int DocumentLength
        {
            get
            {
                return documentLength;
            }
            set
            {

                documentLength = value;
            }
        }


        public int PageRotation
        {
            get
            {
                return pageRotation;
            }
            set
            {

                pageRotation = value;
            }
        }

        public PageProperties()
        {
            
        }
    }

    /// <summary>
    /// The page number is a long, unlike PageProperties.FirstPageNumber, which is an int. The image
    /// is a string and stays null until set.
    /// </summary>
    public class Page
    {

        private long pageNumber = default;

        private string image = default;

        public long PageNumber
        {
            get
            {
                return pageNumber;
            }
            set
            {

                pageNumber = value;
            }
        }


        public string Image
        {
            get
            {
                return image;
            }
            set
            {

                image = value;
            }
        }

        public Page()
        {
            
        }
    }

    /// <summary>
    /// A product line: four descriptive strings and seven amounts, each a ValueAndStatus, so every
    /// figure carries its own status. The amount references are null until assigned, so
    /// item.Count.Value throws NullReferenceException on an item whose Count was never set, while
    /// (decimal)item.Count gives 0 instead.
    /// </summary>
    public class ProductItem
    {

        private string name = default;

        private string unit = default;

        private string productCode = default;

        private string ean = default;

        private ValueAndStatus count = default;

        private ValueAndStatus nettoUnitPrice = default;

        private ValueAndStatus bruttoUnitPrice = default;

        private ValueAndStatus netto = default;

        private ValueAndStatus brutto = default;

        private ValueAndStatus vatRate = default;

        private ValueAndStatus vatAmount = default;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {

                name = value;
            }
        }


        public string Unit
        {
            get
            {
                return unit;
            }
            set
            {

                unit = value;
            }
        }


        public string ProductCode
        {
            get
            {
                return productCode;
            }
            set
            {

                productCode = value;
            }
        }


        public string EAN
        {
            get
            {
                return ean;
            }
            set
            {

                ean = value;
            }
        }


        public ValueAndStatus Count
        {
            get
            {
                return count;
            }
            set
            {

                count = value;
            }
        }


        public ValueAndStatus NettoUnitPrice
        {
            get
            {
                return nettoUnitPrice;
            }
            set
            {

                nettoUnitPrice = value;
            }
        }


        public ValueAndStatus BruttoUnitPrice
        {
            get
            {
                return bruttoUnitPrice;
            }
            set
            {

                bruttoUnitPrice = value;
            }
        }


        public ValueAndStatus Netto
        {
            get
            {
                return netto;
            }
            set
            {

                netto = value;
            }
        }


        public ValueAndStatus Brutto
        {
            get
            {
                return brutto;
            }
            set
            {

                brutto = value;
            }
        }


        public ValueAndStatus VatRate
        {
            get
            {
                return vatRate;
            }
            set
            {

                vatRate = value;
            }
        }


        public ValueAndStatus VatAmount
        {
            get
            {
                return vatAmount;
            }
            set
            {

                vatAmount = value;
            }
        }

        public ProductItem()
        {
            
        }
    }

    /// <summary>
    /// Pairs a decimal amount, exposed as Value over the field amount, with an int status. Both are
    /// 0 for a new instance, which is not the same as a null reference held by a ProductItem.
    /// </summary>
    public class ValueAndStatus
    {

        private decimal amount = default;

        private int status = default;

        public decimal Value
        {
            get
            {
                return amount;
            }
            set
            {

                amount = value;
            }
        }


        public int Status
        {
            get
            {
                return status;
            }
            set
            {

                status = value;
            }
        }

        public ValueAndStatus()
        {
            
        }

        /// <summary>
        /// The amount as a decimal; a missing one reads as 0.
        /// </summary>
        public static explicit operator decimal(ValueAndStatus value)
        {
            // Null-conditional access makes a missing instance read as 0. A null gives 0m, an
            // instance whose Value is 12.50 gives 12.50, and Status is dropped either way. The
            // conversion is explicit, so callers must cast.
            return value?.Value ?? 0m;
        }
    }
}
