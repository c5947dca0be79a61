using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class FrequenciesDAL : AbstractDAL, IFrequenciesDAL
    {
        public FrequenciesDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public Frequencies SelectFrequenciesByID(decimal frequencyId)
        {
            return First<Frequencies>(Query("SELECT * FROM FREQUENCIES WHERE FREQUENCY_ID = @p0", frequencyId));
        }
    }
}
