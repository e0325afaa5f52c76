using System;
using System.IO;
using System.Text.Json;
using MouseFocusPro.Models;

namespace MouseFocusPro.Services
{
    /// <summary>
    /// Finds, loads and saves settings.json for the current <see cref="RunMode"/>.
    /// </summary>
    public static class SettingsService
    {
        public const string FileName = "settings.json";

        private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

        /// <summary>A settings file already beside the EXE marks a portable copy.</summary>
        public static RunMode DetectRunMode(string exeDirectory) =>
            File.Exists(Path.Combine(exeDirectory, FileName)) ? RunMode.Portable : RunMode.Installed;

        public static string GetSettingsPath(RunMode mode, string exeDirectory) => mode == RunMode.Portable
            ? Path.Combine(exeDirectory, FileName)
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MouseFocusPro", FileName);

        /// <summary>
        /// A missing file or one that is not valid JSON gives the defaults, so a bad edit never
        /// stops the app from starting.
        /// </summary>
        public static AppSettings Load(string path)
        {
            if (!File.Exists(path)) return AppSettings.CreateDefault();
            try
            {
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path)) ?? AppSettings.CreateDefault();
            }
            catch (JsonException)
            {
                return AppSettings.CreateDefault();
            }
        }

        public static void Save(AppSettings settings, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(settings, WriteOptions));
        }
    }
}
