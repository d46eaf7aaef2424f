/*
 * Builds the System.Json tree recursively, with one ToJsonValue call per element, and disposes the
 * JsonDocument once the root returns. The result holds only new JsonObject, JsonArray and
 * JsonPrimitive values, never a JsonElement. Invalid text makes JsonDocument.Parse throw.
 */
using System.Json;
using System.Text.Json;

namespace GameModel.Json
{
    // Parses JSON text with System.Text.Json into System.Json values; numbers become int when they fit, else long, else
    // double.
    public static class JsonSerializer
    {
        public static JsonValue Deserialize(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
                return ToJsonValue(document.RootElement);
        }

        private static JsonValue ToJsonValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject jsonObject = new JsonObject();
                    // A repeated property name overwrites the earlier one, so the last value wins.
                    foreach (JsonProperty property in element.EnumerateObject())
                        jsonObject[property.Name] = ToJsonValue(property.Value);
                    return jsonObject;
                case JsonValueKind.Array:
                    JsonArray jsonArray = new JsonArray();
                    foreach (JsonElement item in element.EnumerateArray())
                        jsonArray.Add(ToJsonValue(item));
                    return jsonArray;
                case JsonValueKind.String:
                    return new JsonPrimitive(element.GetString());
                case JsonValueKind.Number:
                    // For example, 5 becomes an int, 3000000000 a long, and 1.5 a double.
                    if (element.TryGetInt32(out int i))
                        return new JsonPrimitive(i);
                    if (element.TryGetInt64(out long l))
                        return new JsonPrimitive(l);
                    return new JsonPrimitive(element.GetDouble());
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JsonPrimitive(element.GetBoolean());
                // A JSON null becomes a C# null entry.
                default:
                    return null;
            }
        }
    }
}
