namespace ZYHISModel
{
    /// <summary>
    /// 工作站
    /// </summary>
    public class WorkStation
    {
        public int WorkstationId { get; set; }
    }
}
