using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine stand-in is one world per process: each test runs alone on a fresh scene that the
/// example builds, acts as its user does, and reads what the run printed.
/// </summary>
public abstract class BookTest : IDisposable
{
    static readonly string server = AppServer.Start();
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    readonly string prefs = Path.GetTempFileName();
    protected FlipGameScene2 scene;

    protected BookTest()
    {
        Environment.SetEnvironmentVariable("FLIPBOOK_API_URL", server);
        Environment.SetEnvironmentVariable("FLIPBOOK_PREFS", prefs);
        Environment.SetEnvironmentVariable("FLIPBOOK_OFFLINE", null);
        Environment.SetEnvironmentVariable("FLIPBOOK_BUNDLES", null);
        FlipGameScene2.menuState = MenuState.none;
        SWMain.locked = false;
        UnitySecurity.isPurchased = false;
        AuthInfo.Info = null;
        PayInfo.Info = null;
        Console.SetOut(output);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        File.Delete(prefs);
    }

    protected void Do(params string[] actions)
    {
        foreach (var action in actions)
            Book.Do(action);
    }

    /// <summary>What the run printed since the last call.</summary>
    protected string Printed()
    {
        var text = output.ToString();
        output.GetStringBuilder().Clear();
        return text;
    }

    /// <summary>Starts the book and waits until the cover's button is up.</summary>
    protected void Open()
    {
        scene = Book.Build();
        Do("wait 2.5");
    }

    /// <summary>Opens the book and leaves the cover for page 1.</summary>
    protected void Leave()
    {
        Open();
        Do("next", "wait 2");
        Assert.True(Shown("menubutton"));
    }

    protected void Jump(int page) => Do("click menubutton", "wait 0.5", "click " + page, "wait 2.5");

    /// <summary>A touch on the card, a drag of dy, and the release, then the voices.</summary>
    protected void Flip(float dy) => Do("press", "drag " + dy, "release", "wait 2");

    protected static bool Shown(string name) => GameObject.Find(name) != null;

    protected static void AssertInOrder(string text, params string[] parts)
    {
        int at = 0;
        foreach (var part in parts)
        {
            at = text.IndexOf(part, at);
            Assert.True(at >= 0, part + " missing or out of order in:\n" + text);
        }
    }
}
