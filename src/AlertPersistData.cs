/*
 * Holds the saved Deleted, Presented and Viewed flags for one alert, under the id given at
 * construction.
 */
namespace Alerts
{
    public class AlertPersistData : AlertPersistentMembers
    {

        private string m_sDataId = "";
        public string DataId
        {
            get { return m_sDataId; }
        }
        
        public AlertPersistData(string sAlertId)
        {
            m_sDataId = sAlertId;
        }
    }
}
