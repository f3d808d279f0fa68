using System;
using System.IO;
using GameHost;

namespace BetterBuildMenu.Tests;

// The stand-in game with the plug-in loaded as the start program loads it, driven by the start
// program's own commands; what it prints is captured.
public sealed class TestGame : IDisposable
{
    public static readonly string DefaultWorld = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "world.txt"));

    private readonly StringWriter _out = new();
    private readonly TextWriter _console = System.Console.Out;
    public Session Session { get; }
    public string ConfigDir { get; }

    private readonly string _plugins;
    private readonly bool _ownConfig;

    private TestGame(string world, string configDir, Action<string> beforeStart)
    {
        _ownConfig = configDir == null;
        ConfigDir = configDir ?? Directory.CreateTempSubdirectory("bbm-config").FullName;
        string plugins = _plugins = Directory.CreateTempSubdirectory("bbm-plugins").FullName;
        File.Copy(typeof(Plugin).Assembly.Location, Path.Combine(plugins, "BetterBuildMenu.dll"));
        beforeStart?.Invoke(ConfigDir);
        System.Console.SetOut(_out);
        Session = Session.Start(world ?? DefaultWorld, ConfigDir, plugins);
    }

    // beforeStart may write files into the config folder (settings, synonyms) before the game starts.
    public static TestGame Start(string world = null, Action<string> beforeStart = null, string configDir = null) =>
        new(world, configDir, beforeStart);

    // Runs the commands and returns what they printed.
    public string Run(params string[] commands)
    {
        int start = _out.GetStringBuilder().Length;
        foreach (string command in commands) Session.Run(command);
        return _out.GetStringBuilder().ToString(start, _out.GetStringBuilder().Length - start);
    }

    public string Output => _out.ToString();
    public Player Player => Session.Player;
    public BuildUi Menu => Hud.instance.m_buildUi;

    public void Dispose()
    {
        Session.Stop();
        System.Console.SetOut(_console);
        Directory.Delete(_plugins, true);
        if (_ownConfig) Directory.Delete(ConfigDir, true);
    }
}
