/*
 * Holds a message name, a URL path and a payload that is always kept as a string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace tordabex.Models
{
    public class Message
    {
        private DefaultContractResolver _contractResolver;
        private string _data;

        private enum EnumMessageType
        {
            Cmd,
            Method
        }

        public string UrlPathName { get; set; }

        /// <summary>
        /// Reads return the stored string, not the object that was assigned.
        /// </summary>
        public object Data
        {
            get { return _data; }
            set
            {
                // Null and strings are stored as given; any other object becomes indented JSON
                // text, so new { a = 1 } is stored as a multi-line object.
                if (null == value || value is string)
                {
                    _data = (string) value;
                }
                else
                {
                    _data =
                        JsonConvert.SerializeObject(value,
                            new JsonSerializerSettings
                            {
                                ContractResolver = _contractResolver,
                                Formatting = Formatting.Indented
                            }
                        );
                }
            }
        }

        public string Name { get; set; }
    }
}
