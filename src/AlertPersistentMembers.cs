/*
 * Carries one alert's deleted, presented and viewed flags as plain settable booleans, all false on
 * construction; setting one runs no checks and nothing here reads or writes the registry.
 */
namespace Alerts
{
    /// <summary>
    /// The alert flags kept in the registry between runs.
    /// </summary>
    public class AlertPersistentMembers
    {
        private bool m_bDeleted = false;
        public bool Deleted
        {
            get { return m_bDeleted; }
            set { m_bDeleted = value; }
        }

        private bool m_bPresented = false;
        public bool Presented
        {
            get { return m_bPresented; }
            set { m_bPresented = value; }
        }

        private bool m_bViewed = false;
        public bool Viewed
        {
            get { return m_bViewed; }
            set { m_bViewed = value; }
        }
    }
}
