using System;
using System.IO;
using UnityEngine;
using Xunit;

// What every test of the game does around the game's start: a fresh engine and save folder, and controller commands
// run through GameStart as the start reads them ("; " between commands).
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Engine.Reset();
        Engine.DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        WalkControl.player = null;
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(Engine.DataPath))
        {
            Directory.Delete(Engine.DataPath, true);
        }
    }

    protected static void Run(string commands)
    {
        GameStart.Run(new StringReader(commands.Replace("; ", "\n")), TextWriter.Null);
    }

    protected static void Until(Func<bool> done, int frames)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            Engine.Frame();
        }
        Assert.True(done());
    }
}
