// Stand-in for the CloneExtensions library (not served by any registry here): GetClone as a deep copy,
// made by a round trip through JSON.
using Newtonsoft.Json;

namespace CloneExtensions
{
    public static class CloneFactory
    {
        public static T GetClone<T>(this T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
