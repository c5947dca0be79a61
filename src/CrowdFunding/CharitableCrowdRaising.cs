/*
 * Forwards the caller's JSON unchanged through a new BlCharitableCrowdRaising and returns its
 * reply text, which is empty on any failure.
 */
namespace HISWebService.CrowdFunding
{
    public class CharitableCrowdRaising : ICharitableCrowdRaising
    {
        public void DoWork()
        {

        }
        public string GGCharitableCrowdRaising(string json)
        {          
            BlCharitableCrowdRaising ccr = new BlCharitableCrowdRaising();
            string resultStr = ccr.CrowdFundingQuery(json);
            return resultStr;
        }      
    }    
}
