/*
 * Struct of four public string fields, all null by default.
 */
namespace HISWebService.ServiceforHLHT.DTO
{
    public struct PCode
    {
        public string code;
        public string name;
        public string syscode;
        public string sysname;
    }
}
