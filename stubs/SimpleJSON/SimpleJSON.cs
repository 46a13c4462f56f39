// Stand-in for SimpleJSON (not the library's code): parse JSON and index it, handing on to
// Newtonsoft.Json. The game only imports the namespace (AchievementController.cs, RowerScript.cs).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JToken.Parse(aJSON));
    }

    public class JSONNode
    {
        readonly JToken token;
        internal JSONNode(JToken token) { this.token = token; }

        public JSONNode this[string aKey] => token is JObject o && o.TryGetValue(aKey, out var v) ? new JSONNode(v) : null;
        public JSONNode this[int aIndex] => token is JArray a && aIndex >= 0 && aIndex < a.Count ? new JSONNode(a[aIndex]) : null;
        public int Count => token is JContainer c ? c.Count : 0;
        public string Value => token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        public static implicit operator string(JSONNode d) => d?.Value;
        public override string ToString() => token.ToString(Formatting.None);
    }
}
