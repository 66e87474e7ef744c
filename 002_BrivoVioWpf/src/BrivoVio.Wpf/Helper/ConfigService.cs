/*
 * Loads and saves the Config as UTF-8 JSON in config.json under the app storage path. The
 * constructor loads at once through Refresh. Refresh falls back to a default Config when the file
 * is missing or fails to parse, including JSON "null", whose null result throws on the Version
 * check and is caught. A file whose Version differs from BuildVersion passes through Migration
 * before it becomes current. Save writes the current Config back, creating the folder first.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO;
using System.Text;

namespace BrivoVio.Wpf.Helper;

public class ConfigService
{
    private readonly FilePathHelper _pathHelper;

    private string ConfigPath => Path.Combine(_pathHelper.AppStoragePath, "config.json");
    public Config Config { get; private set; }

    public ConfigService(FilePathHelper pathHelper)
    {
        _pathHelper = pathHelper;
        Config = new Config();
        Refresh();
    }

    public void Refresh()
    {
        if (!File.Exists(ConfigPath))
        {
            Config = new Config();
            return;
        }

        var json = File.ReadAllText(ConfigPath, Encoding.UTF8);
        try
        {
            var config = JsonConvert.DeserializeObject<Config>(json);
            if (config.Version != Config.BuildVersion)
            {
                Migration(config.Version, Config.BuildVersion, config);
            }
            Config = config;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to load. Load default config.");
            Config = new();
        }
    }

    /// <summary>
    /// Empty here; an override can edit config in place, because Refresh stores that same instance
    /// after the call.
    /// </summary>
    protected virtual void Migration(int fromVersion, int toVersion, Config config) { }

    public void Save()
    {
        if (!Directory.Exists(Path.GetDirectoryName(ConfigPath)))
        {
            var dirPath = Path.GetDirectoryName(ConfigPath);
            if (string.IsNullOrWhiteSpace(dirPath))
            {
                throw new InvalidOperationException();
            }

            Directory.CreateDirectory(dirPath);
        }

        var json = JsonConvert.SerializeObject(Config);
        File.WriteAllText(ConfigPath, json, Encoding.UTF8);
    }
}
