using LitJson;

public static class JSON
{
    public static JsonData JsonDecode(string text) => JsonMapper.ToObject(text);

    /// <summary>A JSON number, written with or without a point.</summary>
    public static int ToInt(this JsonData data) => data.IsDouble ? (int)(double)data : data.IsLong ? (int)(long)data : (int)data;

    public static float ToFloat(this JsonData data) => data.IsDouble ? (float)(double)data : data.IsLong ? (long)data : (int)data;
}
