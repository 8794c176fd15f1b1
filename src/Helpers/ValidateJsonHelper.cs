/*
 * Tells whether a text parses as a JSON token, turning only Json.NET reader errors into false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalriTix.Helpers
{
    public class ValidateJsonHelper
    {
        public bool ValidateJSON(string s)
        {
            try
            {
                JToken.Parse(s);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }
    }
}
