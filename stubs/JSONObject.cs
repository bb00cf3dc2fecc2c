// Replacement for the scripts' JSONObject plug-in (a JSON tree; not served by a registry): only the
// members the scripts call. Parsing and printing hand on to System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public bool b;

    public JSONObject(Type type)
    {
        this.type = type;
    }

    public JSONObject(string json)
    {
        using (JsonDocument document = JsonDocument.Parse(json)) Read(document.RootElement);
    }

    JSONObject(JsonElement element)
    {
        Read(element);
    }

    void Read(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty p in element.EnumerateObject()) SetField(p.Name, new JSONObject(p.Value));
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement e in element.EnumerateArray()) list.Add(new JSONObject(e));
                break;
            case JsonValueKind.String: type = Type.STRING; str = element.GetString(); break;
            case JsonValueKind.Number: type = Type.NUMBER; n = (float)element.GetDouble(); break;
            case JsonValueKind.True:
            case JsonValueKind.False: type = Type.BOOL; b = element.GetBoolean(); break;
            default: type = Type.NULL; break;
        }
    }

    public bool IsNull => type == Type.NULL;
    public JSONObject this[string key] => GetField(key);
    public bool HasField(string key) => keys.Contains(key);

    public JSONObject GetField(string key)
    {
        int i = keys.IndexOf(key);
        return i < 0 ? null : list[i];
    }

    public void SetField(string key, string value) => SetField(key, new JSONObject(Type.STRING) { str = value });
    public void SetField(string key, bool value) => SetField(key, new JSONObject(Type.BOOL) { b = value });

    public void SetField(string key, JSONObject value)
    {
        int i = keys.IndexOf(key);
        if (i < 0)
        {
            keys.Add(key);
            list.Add(value);
        }
        else list[i] = value;
    }

    public void Add(string value) => list.Add(new JSONObject(Type.STRING) { str = value });

    public string Print(bool pretty = false)
    {
        var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = pretty, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            Write(writer);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    void Write(Utf8JsonWriter writer)
    {
        switch (type)
        {
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int i = 0; i < keys.Count; i++)
                {
                    writer.WritePropertyName(keys[i]);
                    list[i].Write(writer);
                }
                writer.WriteEndObject();
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (JSONObject item in list) item.Write(writer);
                writer.WriteEndArray();
                break;
            case Type.STRING: writer.WriteStringValue(str); break;
            case Type.NUMBER: writer.WriteNumberValue(n); break;
            case Type.BOOL: writer.WriteBooleanValue(b); break;
            default: writer.WriteNullValue(); break;
        }
    }
}
