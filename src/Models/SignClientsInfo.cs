/*
 * Holds four free-form strings about a signing client: contact, country, and the AutomateFor and
 * WillDecide answers, with no validation.
 */
namespace ZalriTix.Models
{
    public class SignClientsInfo
    {
        public string Contact {
            get;
            set;
        }
        public string Country {
            get;
            set;
        }
        public string AutomateFor {
            get;
            set;
        }
        public string WillDecide {
            get;
            set;
        }
    }
}
