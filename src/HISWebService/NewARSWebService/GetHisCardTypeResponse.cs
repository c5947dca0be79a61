/*
 * Response listing card types, each with an ID, name and length kept as strings. The list starts
 * null and there is no success flag.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class GetHisCardTypeResponse
    {
        /// <summary>
        /// 卡类型信息
        /// </summary>
        public List<CardTypeInfoItem> CardTypeInfo { get; set; }
    }

    public class CardTypeInfoItem
    {
        public string CardTypeId { get; set; }

        public string CardTypeName { get; set; }

        public string CardLength { get; set; }
    }
}
