/*
 * Response to code verification whose payload is a list of key-value entries, and each helper
 * property searches that list for one key. Token, DecryptionKey and Name return the text of the
 * first entry with a matching key. ErrorList parses its entry's JSON into Error objects. Each
 * lookup returns null when the list is absent or has no entry with the key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FFME.WsObject
{
    public class VerifyCodeResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public IList<Data> Data { get; set; }
        public string Token
        {
            get
            {
                if (Data != null)
                    foreach (Data f in Data)
                    {
                        if (f.Key == "Token")
                            return f.Value.ToString();
                    }
                return null;
            }
        }
        /// <summary>
        /// Reads the entry keyed "CToken", not one named after this property.
        /// </summary>
        public string DecryptionKey
        {
            get
            {
                if (Data != null)
                    foreach (Data f in Data)
                    {
                        if (f.Key == "CToken")
                            return f.Value.ToString();
                    }
                return null;
            }
        }
        public string Name
        {
            get
            {
                if (Data != null)
                    foreach (Data f in Data)
                    {
                        if (f.Key == "Name")
                            return f.Value.ToString();
                    }
                return null;
            }
        }
        /// <summary>
        /// Parses on every read, and the entry's text must be a JSON array of Error objects.
        /// </summary>
        public IList<Error> ErrorList
        {
            get
            {
                if (Data != null)
                    foreach (Data f in Data)
                    {
                        if (f.Key == "ErrorList")
                            return JsonConvert.DeserializeObject<IList<Error>>(f.Value.ToString());
                    }
                return null;
            }
        }
    }
}
