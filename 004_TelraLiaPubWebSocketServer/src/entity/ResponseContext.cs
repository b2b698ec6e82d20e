/*
 * Carries a response as an integer code, a data string and a message text. The lowercase property
 * names are kept as they stand.
 */
namespace TelraLia.Pub.WebSocketServer.entity
{
    /// <summary>
    /// Plain holder with no validation; what a given code means is left to the code that fills it.
    /// </summary>
    public class ResponseContext
    {
        /// <remarks/>
        public int code
        {
            get
            {
                return codeField;
            }
            set
            {
                codeField = value;
            }
        }
        private int codeField;

        /// <remarks/>
        public string data
        {
            get
            {
                return dataField;
            }
            set
            {
                dataField = value;
            }
        }
        private string dataField;

        /// <remarks/>
        public string message
        {
            get
            {
                return messageField;
            }
            set
            {
                messageField = value;
            }
        }
        private string messageField;
    }
}
