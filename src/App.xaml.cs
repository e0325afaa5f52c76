using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using MouseFocusPro.Models;
using MouseFocusPro.Overlay;
using MouseFocusPro.Services;

namespace MouseFocusPro
{
    public partial class App : Application
    {
        private OverlayWindow? _overlay;
        private HotkeyManager? _hotkeys;
        private FileSystemWatcher? _settingsWatcher;
        private System.Windows.Forms.NotifyIcon? _trayIcon;
        private AppSettings _settings = AppSettings.CreateDefault();
        private string _settingsPath = "";
        private bool _ringVisible = true;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string exeDirectory = AppContext.BaseDirectory;
            _settingsPath = SettingsService.GetSettingsPath(SettingsService.DetectRunMode(exeDirectory), exeDirectory);
            _settings = SettingsService.Load(_settingsPath);
            // Writing the defaults on first run gives the user a file to edit.
            if (!File.Exists(_settingsPath)) SettingsService.Save(_settings, _settingsPath);

            _overlay = new OverlayWindow(_settings);
            _overlay.Show();
            _overlay.StartRendering();

            // The overlay's handle exists once it is shown, so the hotkeys are bound after Show.
            _hotkeys = new HotkeyManager(_overlay);
            HotkeySettings keys = _settings.Hotkeys;
            _hotkeys.Register(keys.ToggleRing, ToggleRing);
            _hotkeys.Register(keys.ToggleZoom, () =>
            {
                _settings.Zoom.Enabled = !_settings.Zoom.Enabled;
                _overlay.ApplySettings(_settings);
            });
            _hotkeys.Register(keys.ToggleSpotlight, () =>
            {
                _settings.Spotlight.Enabled = !_settings.Spotlight.Enabled;
                _overlay.ApplySettings(_settings);
            });
            _hotkeys.Register(keys.OpenSettings, OpenSettingsFile);

            _settingsWatcher = new FileSystemWatcher(Path.GetDirectoryName(_settingsPath)!, Path.GetFileName(_settingsPath));
            _settingsWatcher.Changed += OnSettingsFileChanged;
            // Editors that save by writing a temporary file and renaming it raise Renamed instead.
            _settingsWatcher.Renamed += OnSettingsFileChanged;
            _settingsWatcher.EnableRaisingEvents = true;

            // The overlay is click-through and out of the taskbar and Alt+Tab, so the tray menu is
            // the way to reach the settings and to quit.
            if (_settings.General.ShowTrayIcon)
            {
                System.Windows.Forms.ContextMenuStrip menu = new();
                menu.Items.Add("Settings", null, (_, _) => OpenSettingsFile());
                menu.Items.Add("Exit", null, (_, _) => Shutdown());
                _trayIcon = new System.Windows.Forms.NotifyIcon
                {
                    Icon = System.Drawing.SystemIcons.Application,
                    Text = "MouseFocusPro",
                    ContextMenuStrip = menu,
                    Visible = true,
                };
            }
        }

        /// <summary>Hides or shows the ring for this session; the saved Ring.Enabled stays.</summary>
        private void ToggleRing()
        {
            _ringVisible = !_ringVisible;
            _overlay?.SetRingVisibleOverride(_ringVisible);
        }

        private void OpenSettingsFile() => Process.Start(new ProcessStartInfo(_settingsPath) { UseShellExecute = true });

        private void OnSettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            AppSettings settings;
            // The editor may still hold the file; the change event that follows its write brings
            // the finished file.
            try { settings = SettingsService.Load(_settingsPath); }
            catch (IOException) { return; }

            // The watcher raises its events on a pool thread; the overlay belongs to the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                _settings = settings;
                _overlay?.ApplySettings(settings);
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _trayIcon?.Dispose();
            _settingsWatcher?.Dispose();
            _hotkeys?.Dispose();
            _overlay?.StopRendering();
            _overlay?.Cleanup();
            base.OnExit(e);
        }
    }
}
