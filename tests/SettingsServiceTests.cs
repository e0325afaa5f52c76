/*
 * Exercises the settings service in a fresh temporary folder that each test instance creates and
 * deletes in Dispose. The tests cover a save-then-load round trip, the switch from installed to
 * portable mode once a settings file sits beside the executable, and the fallback to defaults for
 * a missing or truncated file.
 */
using System;
using System.IO;
using System.Text.Json;
using MouseFocusPro.Models;
using MouseFocusPro.Services;
using Xunit;

namespace MouseFocusPro.Tests
{
    public sealed class SettingsServiceTests : IDisposable
    {
        // Stands in for the EXE's folder.
        private readonly string _directory = Directory.CreateTempSubdirectory("settings-tests-").FullName;

        public void Dispose() => Directory.Delete(_directory, recursive: true);

        [Fact]
        public void SavedSettingsLoadBack()
        {
            // The "nested" folder does not exist yet, so this also checks that Save creates the
            // directory.
            string path = Path.Combine(_directory, "nested", SettingsService.FileName);
            AppSettings settings = AppSettings.CreateDefault();
            settings.Ring.Diameter = 95;
            settings.Hotkeys.ToggleZoom = "Ctrl+Shift+F2";

            SettingsService.Save(settings, path);
            AppSettings loaded = SettingsService.Load(path);

            Assert.Equal(95, loaded.Ring.Diameter);
            Assert.Equal("Ctrl+Shift+F2", loaded.Hotkeys.ToggleZoom);
        }

        [Fact]
        public void RunModeFollowsSettingsFileBesideExe()
        {
            // An empty folder has no settings file, so the path must resolve elsewhere, under
            // application data.
            Assert.Equal(RunMode.Installed, SettingsService.DetectRunMode(_directory));
            Assert.NotEqual(Path.Combine(_directory, SettingsService.FileName),
                SettingsService.GetSettingsPath(RunMode.Installed, _directory));

            // DetectRunMode only checks that the file exists, so any content marks the folder
            // portable.
            File.WriteAllText(Path.Combine(_directory, SettingsService.FileName), "{}");

            Assert.Equal(RunMode.Portable, SettingsService.DetectRunMode(_directory));
            Assert.Equal(Path.Combine(_directory, SettingsService.FileName),
                SettingsService.GetSettingsPath(RunMode.Portable, _directory));
        }

        [Fact]
        public void MissingOrBrokenFileGivesDefaults()
        {
            // Comparing serialized JSON checks every field against the defaults in one assert.
            string defaults = JsonSerializer.Serialize(AppSettings.CreateDefault());
            string path = Path.Combine(_directory, SettingsService.FileName);

            Assert.Equal(defaults, JsonSerializer.Serialize(SettingsService.Load(path)));

            // The JSON ends mid-value, so deserialization throws JsonException and Load returns
            // the defaults.
            File.WriteAllText(path, "{ \"Ring\": { \"Diameter\": ");
            Assert.Equal(defaults, JsonSerializer.Serialize(SettingsService.Load(path)));
        }
    }
}
