/*
 * Response holding a success flag, a message and a list of CardtypeInfo records, each describing
 * one card type entirely through string fields.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class CardtypeInfoResonse
    {
        public string Issuccess { get; set; }

        public string Message { get; set; }

        public List< CardtypeInfo> cardtypeinfo { get; set; }
    }
    /// <summary>
    /// Flaginvalid and Enablevirtual stay strings, and nothing in this class parses them.
    /// </summary>
    public class CardtypeInfo
    {
        public string Cardtypeid { get; set; }

        public string Cardtypename { get; set; }

        public string Cardlength { get; set; }

        public string Memo { get; set; }

        public string Flaginvalid { get; set; }

        public string Enablevirtual { get; set; }

    }
}
