// Stand-ins for Belvator.AndroidBridge, the app's Android plug-in: the toast prints its text, the
// Alipay pay stand-in is a billing stand-in that answers unpaid, and the Alipay sign-in stand-in
// signs nobody in. Nothing here sets a purchase.
using System;

namespace Belvator.AndroidBridge
{
    public class AndroidToastUtil
    {
        public enum Duration { LENGTH_SHORT }
        public static readonly AndroidToastUtil Instance = new AndroidToastUtil();
        public void MakeToast(string text, Duration duration) => Console.WriteLine("toast: " + text);
    }

    public class AndroidAlipayPay
    {
        public static readonly AndroidAlipayPay Instance = new AndroidAlipayPay();
        public void pay(string payInfo) => Console.WriteLine("alipay pay: " + payInfo + " -> not paid");
    }

    public class AndroidAlipayAuth
    {
        public static readonly AndroidAlipayAuth Instance = new AndroidAlipayAuth();
        public void login(string authInfo) => Console.WriteLine("alipay login: " + authInfo + " -> not signed in");
    }
}
