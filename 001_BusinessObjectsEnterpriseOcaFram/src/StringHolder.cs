namespace BusinessObjects.Enterprise.Lib.Holder
{

    /// <summary>
    /// Holds a string that a call may replace, as an out value.
    /// </summary>
    public class StringHolder
    {
        private string m_value;

        public StringHolder(string value)
        {
            m_value = value;
        }

        public string get()
        {
            return m_value;
        }

        public void set(string value)
        {
            m_value = value;
        }
    }

}
