/*
 * Exposes card-reading operations as a service whose methods each take and return XML strings,
 * with a root element that carries IsSuccess plus either result data or ErrMsg. One method reports
 * how card types map to card-number lengths, and a configuration flag can switch this off. Another
 * cleans up a scanned card number by stripping non-digits, decrypting it or truncating it, based
 * on reader configuration. The third replaces a patient's card by finding the old card and passing
 * the swap to the cash-desk business object. No state is shared between calls, and errors raised
 * during each method's work become an IsSuccess 0 reply.
 */
using System;
using System.ServiceModel;
using System.Web.Services;
using System.Xml;
using ZYHISBLLComm;
using ZYHISBLLComm.Out;
using ZYHISBLLMZSK;
using ZYHISDAL;
using ZYHISDAL.Out;
using ZYHISModel;
namespace HISWebService.ReadCard
{
    /// <summary>
    /// HIS的门诊收款平台WebService
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true),System.ComponentModel.DesignerCategory("code"),
     WebServiceBinding(Name = "", Namespace = "")]
    public class ReadCard : IReadCard
    {
        
        /// <summary>
        /// Does nothing and returns nothing.
        /// </summary>
        public void DoWork()
        {

        }
        /// <summary>
        /// 获取卡类型与卡长度的对应关系
        /// </summary>
        /// <returns></returns>
        public string GetLengthVsCardType()
        {
            System.Text.StringBuilder outValue = new System.Text.StringBuilder();
            outValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            //声明好返回值变量，暂时为空。
            try
            {
                // Any value other than "1", including an empty one, turns the feature off; the
                // reply still reports success, with -1 in place of the mapping.
                if (ConfigMZSK.GetConfigValueForValue("ReadCardConfig", "IsOpenOnePersonManyCards") != "1")
                {
                    outValue.Append("<IsSuccess>1</IsSuccess>");
                    outValue.Append("<TypeVsLength>-1</TypeVsLength>");
                    
                }
                else
                {
                    //创建外诊收款业务执行对象
                    OutCardsBLL CardBLL = new OutCardsBLL((HISDataObj)null);
                    //获取对应关系
                    System.Data.DataTable dt = CardBLL.GetCardTypeByLength();
                    // A null or empty table is reported as a failure, not as an empty mapping.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        outValue.Append("<IsSuccess>1</IsSuccess>");
                        outValue.Append("<TypeVsLength>");
                        foreach (System.Data.DataRow dr in dt.Rows)
                        {
                            // Each row becomes id_length_name followed by "|", so rows (1, 10, X)
                            // and (2, 18, Y) give "1_10_X|2_18_Y|".
                            outValue.Append(dr["CARD_TYPE_ID"].ToString() + "_" + dr["CARD_LENGTH"].ToString() + "_" + dr["CARD_TYPE_NAME"].ToString() + "|");
                        }
                        // Drops the trailing "|" from the last row, so the example above ends as
                        // "1_10_X|2_18_Y". At least one row exists here, so there is always a "|"
                        // to remove.
                        string outValueStr = outValue.ToString();
                        outValue.Clear();
                        outValue.Append(outValueStr.Substring(0, outValueStr.Length - 1));
                        outValue.Append("</TypeVsLength>");
                    }
                    else
                    {
                        outValue.Append("<IsSuccess>0</IsSuccess>");
                        outValue.Append("<ErrMsg>获取卡类型与卡长度对应关系异常!</ErrMsg>");
                    }
                }
                outValue.Append("</root>");
            }
            #region 捕获异常
            catch (Exception ex)
            {
                
                // Partial content may already be in the builder, so the reply is rebuilt from
                // scratch as a complete error document.
                outValue.Clear();
                outValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
                outValue.Append("<IsSuccess>0</IsSuccess>");
                outValue.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                outValue.Append("</root>");
            }
            #endregion
            return outValue.ToString();
        }
        /// <summary>
        /// 获取卡号
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetCardNo(string inValue)
        {
            XmlDocument readXml = new XmlDocument();
            System.Text.StringBuilder outValue = new System.Text.StringBuilder();
            outValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            //声明好返回值变量，暂时为空。
            try
            {
                readXml.LoadXml(inValue);
                string cardNo ="" ;
                int cardType=1;
                try
                {
                    // A missing node throws a null reference error and a non-integer CardType
                    // throws a format error; the catch below turns both into one fixed input
                    // message.
                    cardNo = readXml.SelectSingleNode("/root/CardNo").InnerText;
                    cardType=Convert.ToInt32(readXml.SelectSingleNode("/root/CardType").InnerText);
                }
                catch(Exception)
                {
                    throw new Exception("输入参数不正确，请确认！");
                }
                #region 获取卡参数
                string commNeed = "";
                string readType = "";
                bool IsDecrypt=false;
                int cardL=-1;
                string delSpecialCharFromCardNo = "";
                try
                {
                    commNeed = ConfigMZSK.GetConfigValueForValue("ReadCardConfig", "CommNeed");//当前使用读卡器
                    readType = ConfigMZSK.GetConfigValueForValue("ReadCardConfig", "ReadType" + commNeed);//读卡方式
                    // Decryption is enabled only when the active reader's read mode is "3" and its
                    // card type setting is anything other than CodeCard. The reader-specific keys
                    // are formed by appending the CommNeed value to the key name.
                    if (readType == "3" && ConfigMZSK.GetConfigValueForValue("ReadCardConfig", "CardType" + commNeed) != "CodeCard")
                    {
                        IsDecrypt = true;
                    }
                    // A missing or non-numeric Length setting throws here and produces the fixed
                    // configuration message.
                    cardL = Convert.ToInt32(ConfigMZSK.GetConfigValueForValue("ReadCardConfig", "Length"));
                    // 是否从卡号中除去非数字内容(1：是  0：否)
                    delSpecialCharFromCardNo = ConfigMZSK.GetConfigValueForValue("ReadCardConfig", "DelSpecialCharFromCardNo");
                }
                catch (Exception)
                {
                    throw new Exception("获取读卡配置失败！请重试或联系管理员！");
                }
                // Holding the types as the text "1,2" means the Contains checks below match only
                // card types 1 and 2.
                string cardType1 = "1,2";
                #endregion
                    // 是否从卡号中除去非数字内容(1：是  0：否)
                    if (delSpecialCharFromCardNo == "1")
                    {
                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]"); 
                        // For example, "12-34 56" becomes "123456". Stripping happens before the
                        // length-based choice of decryptor and before truncation, so both see the
                        // cleaned number.
                        cardNo = regex.Replace(cardNo, "");
                    }
                    string IsEncryptCardNo = ConfigMZSK.GetConfigValueForValue("CybeNixPaymentPlatformSetting",
                        "CybeNixCardIsEncryptCard");//是否解密百灵平台传过来的卡号
                    // Any setting other than "0", including an empty or missing one, counts as
                    // "1".
                    IsEncryptCardNo = IsEncryptCardNo == "0" ? "0" : "1";
                    // Types 1 and 2 are decrypted when the reader is in decrypt mode, and type 3
                    // is decrypted when the encryption flag is on. No truncation is applied to a
                    // decrypted number.
                    if ((IsDecrypt && cardType1.Contains(cardType.ToString())) || (cardType == 3 && IsEncryptCardNo == "1"))
                    {
                        //根据卡号长度获取解密类型
                        ICardNoEncrypt cardNoEncrypt = CardNoEncryptFactoryBL.CreateCardNoEncrypt(cardNo.Length);
                        //卡号解密
                        cardNo = cardNoEncrypt.Decrypt(cardNo);
                    }
                    else
                    {
                        // Only types 1 and 2 are cut to the configured length: with Length 10,
                        // "123456789012" becomes "1234567890". Shorter numbers and other types
                        // pass through unchanged.
                        if (cardType1.Contains(cardType.ToString()) && cardNo.Length > cardL)
                        {
                            cardNo = cardNo.Substring(0, cardL);
                        }
                    }
                
                outValue.Append("<IsSuccess>1</IsSuccess>");
                outValue.Append("<ReCardNo>" + cardNo + "</ReCardNo>");

                outValue.Append("</root>");
            }
            #region 捕获异常
            catch (Exception ex)
            {

                outValue.Clear();
                outValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
                outValue.Append("<IsSuccess>0</IsSuccess>");
                outValue.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                outValue.Append("</root>");
            }
            #endregion
            return outValue.ToString();
        }
        /// <summary>
        /// 换卡
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string CardChange(string inValue)
        {
            XmlDocument readXml = new XmlDocument();
            System.Text.StringBuilder outValue = new System.Text.StringBuilder();
            outValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            //声明好返回值变量，暂时为空。

            string oldCardNo ="" ;
            // cardType stays 1, because no input field sets it, and it is used for both the lookup
            // and the swap.
            string newCardNo = "";
            string patIdCardNo = "";
            int cardType = 1;
            try
            {
                readXml.LoadXml(inValue);
                oldCardNo = readXml.SelectSingleNode("/root/oldCardNo").InnerText;
                newCardNo = readXml.SelectSingleNode("/root/newCardNo").InnerText;
                patIdCardNo = readXml.SelectSingleNode("/root/patIdCardNo").InnerText;
            }
            catch
            {
                // On a parse failure or a missing node, the method returns early with a complete
                // error reply instead of reaching the outer catch.
                outValue.Append("<IsSuccess>0</IsSuccess>");
                outValue.Append("<ErrMsg>输入参数不正确，请确认！</ErrMsg>");
                outValue.Append("</root>");
                return outValue.ToString();
            }
            try
            {
                // The DAL implementation is supplied by ClassBuilder; the old card is matched by
                // its number, the card type and the patient's ID card number.
                IOutCardsDAL dal = ClassBuilder.GetInstance().GetClass<IOutCardsDAL>();
                OutCards outcard = dal.SelectOutCards(oldCardNo, cardType, patIdCardNo);
                if (outcard == null)
                {
                    outValue.Append("<IsSuccess>0</IsSuccess>");
                    outValue.Append("<ErrMsg>本地数据不存在该卡号信息</ErrMsg>");
                    outValue.Append("</root>");
                }
                else
                {
                    //初始化数据层访问对象
                    ZYHISModel.HISDataObj objHelper = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                    // The swap is recorded under the operator who created the old card.
                    objHelper.UserSysId = outcard.CreateOperatorId;
                    SystemUserBL userBL = new SystemUserBL(objHelper);
                    //获取系统用户信息
                    ZYHISModel.SystemUser entityUser = userBL.GetSystemUserById(objHelper.UserSysId);
                    //数据层访问对象赋值
                    if (entityUser != null)
                    {
                        // Department and hospital are copied only when that user exists; otherwise
                        // objHelper keeps whatever its constructor set.
                        objHelper.DeptId = entityUser.DeptId;
                        objHelper.HospitalId = entityUser.HospitalId;
                        objHelper.WorkStationId = -1;
                    }
                    FaceCash newFaceCash = new FaceCash(objHelper);
                    string errMsg = "";
                    decimal cardMoney = 0;
                    // Passes the new card number and the old card's id; the remaining arguments
                    // are fixed values. The errMsg and cardMoney it fills are not placed in the
                    // reply.
                    bool result = newFaceCash.HuanKa(ref errMsg, newCardNo, outcard.OutCardId, "-1", "", cardType, ref cardMoney, "1", "-1", -1, "");
                    if (result)
                    {
                        outValue.Append("<IsSuccess>1</IsSuccess>");
                        outValue.Append("<ErrMsg></ErrMsg>");
                        outValue.Append("</root>");
                    }
                    else
                    {
                        outValue.Append("<IsSuccess>0</IsSuccess>");
                        outValue.Append("<ErrMsg>换卡失败</ErrMsg>");
                        outValue.Append("</root>");
                    }
                }
            }
            #region 捕获异常
            catch (Exception ex)
            {

                // Partial content may already be in the builder, so the error reply is rebuilt
                // from the XML header.
                outValue.Clear();
                outValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
                outValue.Append("<IsSuccess>0</IsSuccess>");
                outValue.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                outValue.Append("</root>");
            }
            #endregion
            return outValue.ToString();
        }

    }
}
