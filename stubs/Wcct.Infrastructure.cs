// Stand-in for the host application's services (Wcct.Infrastructure): logging, the settings store,
// and the two services that the host implements, closing the application and the tray's activities.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.Json;

namespace Wcct.Infrastructure
{
    /// <summary>
    /// Writes log lines to standard error.
    /// </summary>
    public static class Logging
    {
        public static void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void Warn(string format, params object[] args)
        {
            Write("WARN", format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        private static void Write(string level, string format, object[] args)
        {
            Console.Error.WriteLine("{0} {1}", level, args.Length == 0 ? format : string.Format(format, args));
        }
    }

    /// <summary>
    /// String settings kept in a file beside the program, so they survive a restart.
    /// </summary>
    public class ConfigurationSettings
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "Wcct.Settings.json");

        public static ConfigurationSettings Default { get; } = new ConfigurationSettings();

        public string GetValueByKey(string key, string defaultValue)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : defaultValue;
        }

        public void SetValueByKey(string key, string value)
        {
            lock (FilePath)
            {
                Dictionary<string, string> values = Read();
                values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        private static Dictionary<string, string> Read()
        {
            lock (FilePath)
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }
        }
    }

    /// <summary>
    /// The host's close: Closing may cancel it; each closable task is run, and the host exits once
    /// every task has called back.
    /// </summary>
    public interface IAppClosable
    {
        event CancelEventHandler Closing;

        void AddClosableTask(Action<Action> task);
    }

    /// <summary>
    /// The host's tray: the activities it shows as running.
    /// </summary>
    public interface ITrayDataService
    {
        void AddActivity(object activity);

        void RemoveActivity(object activity);
    }
}
