/*
 * Response with a string success flag, an error message and a list of registration counts for each
 * doctor.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class GetRegisterInfoByDocIdResponse
    {
        /// <summary>
        /// 返回成功或失败
        /// </summary>
        public string IsSuccess { get; set; }

        /// <summary>
        /// 返回成功或失败原因
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 挂号信息
        /// </summary>
        public List<RegisterInfoByDocId> RegisterInfoByDocId { get; set; }
    }
    public class RegisterInfoByDocId
    {
        public string DocId { get; set; }

        /// <summary>
        /// The three counts are int, so unset counts read as 0. Nothing here keeps them consistent
        /// with one another.
        /// </summary>
        public int AllRegisterNum { get; set; }

        public int HaveRegisterNum { get; set; }

        public int LastRegisterNum { get; set; }
    }
}
