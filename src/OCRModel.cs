/*
 * Three plain data holders. Each property is a get/set pair over a private field that stores and
 * returns the value unchanged. Nothing validates the values, and fields keep the language defaults
 * (null strings, false, zero) until they are set. No property depends on another, within a class
 * or across the classes.
 */
using System;

namespace OCRXL
{
    public class JpkCode
    {
        /// <summary>
        /// This stays null until code is assigned, and any string, including an empty one, is
        /// accepted.
        /// </summary>
        private string _code;

        public string code
        {
            get
            {
                return _code;
            }

            set
            {
                _code = value;
            }
        }
    }

    public class Barcode
    {
        /// <summary>
        /// Text and Type are independent: setting one neither checks nor changes the other, so a
        /// barcode can hold text with a null Type.
        /// </summary>
        private string _Text;
        private string _Type;

        public string Text
        {
            get
            {
                return _Text;
            }

            set
            {
                _Text = value;
            }
        }

        public string Type
        {
            get
            {
                return _Type;
            }

            set
            {
                _Type = value;
            }
        }
    }

    public class Attachment
    {
        /// <summary>
        /// These flags are only stored values, and the class holds no data of its own, so CanRead
        /// being true makes nothing readable here.
        /// </summary>
        private bool _CanRead;
        private bool _CanSeek;
        private bool _CanTimeout;
        private bool _CanWrite;
        /// <summary>
        /// Length and Position are ints with no check between them, so Position may be negative or
        /// exceed Length.
        /// </summary>
        private int _Length;
        private int _Position;
        /// <summary>
        /// The timeouts are stored even when CanTimeout is false, because nothing ties them to that
        /// flag.
        /// </summary>
        private int _ReadTimeout;
        private int _WriteTimeout;

        public bool CanRead
        {
            get
            {
                return _CanRead;
            }

            set
            {
                _CanRead = value;
            }
        }

        public bool CanSeek
        {
            get
            {
                return _CanSeek;
            }

            set
            {
                _CanSeek = value;
            }
        }

        public bool CanTimeout
        {
            get
            {
                return _CanTimeout;
            }

            set
            {
                _CanTimeout = value;
            }
        }

        public bool CanWrite
        {
            get
            {
                return _CanWrite;
            }

            set
            {
                _CanWrite = value;
            }
        }

        public int Length
        {
            get
            {
                return _Length;
            }

            set
            {
                _Length = value;
            }
        }

        public int Position
        {
            get
            {
                return _Position;
            }

            set
            {
                _Position = value;
            }
        }

        public int ReadTimeout
        {
            get
            {
                return _ReadTimeout;
            }

            set
            {
                _ReadTimeout = value;
            }
        }

        public int WriteTimeout
        {
            get
            {
                return _WriteTimeout;
            }

            set
            {
                _WriteTimeout = value;
            }
        }
    }
}
