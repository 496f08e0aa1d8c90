namespace bambino.common.app
{
    /// <summary>
    /// A contact picked from the phone: a phone number and a display name.
    /// </summary>
    public class Contact
    {
        private string m_phoneNumber;
        private string m_displayName;

        public void setPhoneNumber(string phoneNumber)
        {
            m_phoneNumber = phoneNumber;
        }

        public string getPhoneNumber()
        {
            return m_phoneNumber;
        }

        public void setDisplayName(string displayName)
        {
            m_displayName = displayName;
        }

        public string getDisplayName()
        {
            return m_displayName;
        }
    }
}
