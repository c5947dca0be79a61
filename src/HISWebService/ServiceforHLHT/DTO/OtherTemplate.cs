/*
 * Builds request messages as XML strings in the urn:hl7-org:v3 namespace. Each nested class holds
 * two string properties, and its ToString writes an XML declaration followed by one fixed-shape
 * element with those values inserted by position. No state is shared: callers set the properties
 * and then call ToString.
 */
using System;
using System.Linq;
using System.Text;

namespace HISWebService.ServiceforHLHT.DTO
{
    public class OtherTemplate
    {
        public OtherTemplate()
        { }

        /// <summary>
        /// 获取文档角标
        /// </summary>
        public class GetDocumentStroedInfoRequest
        {
            /// <summary>
            /// 消息ID
            /// </summary>
            public string Guid { get; set; }

            /// <summary>
            /// 健康卡号
            /// </summary>
            public string ICCard { get; set; }

            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                str.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?> ");
                // Guid fills the Id extension and ICCard the IdentityId text, both unescaped; a
                // null property becomes empty text, and the document title is a fixed literal.
                str.AppendFormat(@"<GetDocumentStroedInfoRequest xmlns=""urn:hl7-org:v3"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""> <Id root=""请求消息OID"" extension=""{0}""></Id> <IdentityId>{1}</IdentityId> <DocumentTitle>住院医嘱</DocumentTitle> </GetDocumentStroedInfoRequest>",Guid,ICCard);
                return str.ToString();
            }
        }

        /// <summary>
        /// 获取文档正文
        /// </summary>
        public class RetrieveDocumentSetRequest
        {
            /// <summary>
            /// 消息ID
            /// </summary>
            public string Guid { get; set; }

            /// <summary>
            /// 医疗文档Id
            /// </summary>
            public string DocOrderId { get; set; }

            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                str.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?> ");
                // Guid goes into the ID extension and DocOrderId into DocumentUniqueId; neither
                // value passes through any escaping.
                str.AppendFormat(@"<RetrieveDocumentSetRequest xmlns=""urn:hl7-org:v3"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""> <ID root=""响应消息OID"" extension=""{0}""></ID> <DocumentRequest> <DocumentUniqueId>{1}</DocumentUniqueId> </DocumentRequest> </RetrieveDocumentSetRequest>",Guid,DocOrderId);
                return str.ToString();
            }
        }

    }
}
