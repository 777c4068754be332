using UnityEngine;

public static class SWMain
{
    /// <summary>While set, the touch Buttons ignore the finger.</summary>
    public static bool locked;
}

public static class AppPrefs
{
    public static bool GetBool(string key, bool defaultValue) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);
}

public static class UnitySecurity
{
    /// <summary>False unless a test's own call sets it.</summary>
    public static bool isPurchased { get; internal set; }
}

public static class StreamingAssetsPath
{
    /// <summary>The StreamingAssets folder as a URL that WWW takes.</summary>
    public static string path => "file://" + Application.streamingAssetsPath;
}

public class AuthInfo
{
    public static AuthInfo Info;
    public string authInfo;
    public AuthInfo(string authInfo) => this.authInfo = authInfo;
}

public class PayInfo
{
    public static PayInfo Info;
    public string payInfo;
    public PayInfo(string payInfo) => this.payInfo = payInfo;
}
