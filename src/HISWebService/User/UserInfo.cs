/*
 * Plain data-transfer types for handing staff information to external systems. A reply wrapper
 * holds a success flag, an error text and a list of per-user records. Each record is a set of
 * string fields for name, title, doctor level, photo, introduction, specialty, user id and two
 * department id/name pairs. There is no logic; the classes only carry values.
 */
using System.Collections.Generic;
using System.Web;

namespace HISWebService.User
{
    /// <summary>
    /// The success flag is a string, not a bool, so callers compare its text. Properties that are
    /// never assigned stay null, the list included.
    /// </summary>
    public class UserInfoReturn
    {
        /// <summary>
        /// 是否成功标识
        /// </summary>
        public string isSuccess
        {
            get;
            set;
        }
        /// <summary>
        /// 失败信息
        /// </summary>
        public string errMsg
        {
            get;
            set;
        }

        /// <summary>
        /// 返回用户信息
        /// </summary>
        public List<UserInfoForThirdPartSystem> list
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Department ids and names come in pairs: one pair for the accounting department and one for
    /// the registration department. Every field, including the photo, is a string.
    /// </summary>
    public class UserInfoForThirdPartSystem
    {
        #region  属性
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string userName
        {
            get;
            set;
        }

        /// <summary>
        ///职称
        /// </summary>
        public string postTitleName
        {
            get;
            set;
        }

        /// <summary>
        /// 门诊医师级别
        /// </summary>
        public string userLevel
        {
            get;
            set;
        }

        /// <summary>
        /// 用户照片
        /// </summary>
        public string userImg
        {
            get;
            set;
        }

        /// <summary>
        /// 用户简介
        /// </summary>
        public string userIntroduction
        {
            get;
            set;
        }

        /// <summary>
        /// 用户专长
        /// </summary>
        public string userSpecialty
        {
            get;
            set;
        }

        /// <summary>
        ///列支科室ID
        /// </summary>
        public string accountsDeptId
        {
            get;
            set;
        }

        /// <summary>
        /// 列支科室名称
        /// </summary>
        public string accountsDeptName
        {
            get;
            set;
        }

        /// <summary>
        ///挂号科室ID
        /// </summary>
        public string secondaryDeptId
        {
            get;
            set;
        }

        /// <summary>
        /// 挂号科室名称
        /// </summary>
        public string secondaryDeptName
        {
            get;
            set;
        }

        /// <summary>
        /// 用户id
        /// </summary>
        public string userCode
        {
            get;
            set;
        }
        #endregion
    }
}
