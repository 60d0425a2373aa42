namespace EmailUtilsMy
{
    /// <summary>
    /// Where the e-mail export goes: SMTP host and port, sender and recipient, taken from the
    /// measurement list.
    /// </summary>
    public class DestinationEmailInfo
    {
        public DestinationEmailInfo(string smtpHost, int smtpPort, string from, string to, bool active)
        {
            SmtpHost = smtpHost;
            SmtpPort = smtpPort;
            From = from;
            To = to;
            Active = active;
        }

        public string SmtpHost { get; private set; }
        public int SmtpPort { get; private set; }
        public string From { get; private set; }
        public string To { get; private set; }
        public bool Active { get; private set; }

        public bool Filled
        {
            get { return !string.IsNullOrEmpty(SmtpHost) && SmtpPort > 0 && !string.IsNullOrEmpty(From) && !string.IsNullOrEmpty(To); }
        }
    }
}
