namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 挂号记录
    /// </summary>
    public interface IRegisterBL
    {
        /// <summary>
        /// 写入挂号记录（挂号ID回填到挂号信息）
        /// </summary>
        bool AddNewRegister(ParamSaveRegisterInfo paramSaveRegisterInfo);

        /// <summary>
        /// 挂号类别收费后是否写挂号记录
        /// </summary>
        bool CheckAddRegInfoByRegisterClassId(int registerClassId);
    }
}
