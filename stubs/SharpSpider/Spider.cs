// Stand-in for SharpSpider (no registry serves it): the one member this project calls, handing on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace SharpSpider
{
    public static class Spider
    {
        public static T JsonToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
