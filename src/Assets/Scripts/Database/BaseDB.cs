using System;
using Newtonsoft.Json;

namespace Assets.Scripts.Database
{
    /// <summary>
    /// A catalogue as the server sends it: the JSON of its class.
    /// </summary>
    [Serializable]
    public class BaseDB
    {
        public static T Load<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
