// Stand-in for the SimpleJSON library (not the library itself), on System.Text.Json: only the members the scripts use.
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JsonDocument.Parse(aJSON).RootElement);
    }

    // A missing key gives a node that converts to null, has Count 0 and answers every key with a missing node again.
    public class JSONNode
    {
        readonly JsonElement? element;

        internal JSONNode(JsonElement? element) => this.element = element;

        JsonValueKind Kind => element?.ValueKind ?? JsonValueKind.Undefined;

        public JSONNode this[int aIndex] => Kind == JsonValueKind.Array && aIndex >= 0 && aIndex < Count ? new JSONNode(element.Value[aIndex]) : new JSONNode(null);

        public JSONNode this[string aKey] => Kind == JsonValueKind.Object && element.Value.TryGetProperty(aKey, out var value) ? new JSONNode(value) : new JSONNode(null);

        public int Count => Kind switch
        {
            JsonValueKind.Array => element.Value.GetArrayLength(),
            JsonValueKind.Object => element.Value.EnumerateObject().Count(),
            _ => 0,
        };

        public static implicit operator string(JSONNode d) => d.Kind switch
        {
            JsonValueKind.String => d.element.Value.GetString(),
            JsonValueKind.Undefined or JsonValueKind.Null => null,
            _ => d.element.Value.GetRawText(),
        };

        public override string ToString() => element?.GetRawText() ?? "";
    }
}
