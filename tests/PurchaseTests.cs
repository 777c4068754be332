/*
 * Checks the buy and restore buttons against the app server that BookTest starts. A buy on a
 * locked page logs a pay request and leaves the book unpaid, offline mode answers both buttons
 * with one network toast, restore signs in and then reuses its cached auth info, and an unknown
 * bundle gets a toast.
 */
using System;
using Xunit;

public class PurchaseTests : BookTest
{
    const string NoNetwork = "toast: 您好像没有开启网络功能，请打开WIFI或3G/4G";

    [Fact]
    public void BuyingPaysWithTheServersPayInfoAndStaysUnpaid()
    {
        Leave();
        Do("click menubutton", "wait 0.5", "click purchase", "click 6");
        Assert.Contains("alipay pay: pay_info for com.example.family -> not paid", Printed());
        Assert.True(Shown("purchaseTip"));
    }

    [Fact]
    public void OfflineBuyAndRestoreToast()
    {
        // Set before Open so the book starts offline; the base constructor clears it for the next
        // test.
        Environment.SetEnvironmentVariable("FLIPBOOK_OFFLINE", "1");
        Open();
        Printed();
        Do("click purchase");
        Assert.Contains(NoNetwork, Printed());
        Do("click restorepurchase");
        Assert.Contains(NoNetwork, Printed());
    }

    [Fact]
    public void RestoreSignsInWithTheAuthInfoAndCachesIt()
    {
        Open();
        Do("click restorepurchase");
        const string login = "alipay login: auth_info for com.example.family -> not signed in";
        Assert.Contains(login, Printed());
        // A second request would be refused now; the cached auth info is used instead.
        Environment.SetEnvironmentVariable("FLIPBOOK_BUNDLES", "com.example.other");
        Do("click restorepurchase");
        // Once the echoed action is removed, the second click prints only the same login line and
        // no bundle toast.
        Assert.Equal(login + "\n", Printed().Replace("> click restorepurchase\n", ""));
    }

    [Fact]
    public void RestoreForABundleTheServerDoesNotKnowToasts()
    {
        Environment.SetEnvironmentVariable("FLIPBOOK_BUNDLES", "com.example.other");
        Open();
        Do("click restorepurchase");
        Assert.Contains("toast: 没有此bundle对应的产品信息", Printed());
    }
}
