/*
 * Holds one public string field, id, initialised to an empty string.
 */
namespace HISWebService.Message
{
    using System;

    public class jsonMessageContetn
    {
        public String id = "";
    }
}
