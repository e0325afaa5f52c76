using System;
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

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string exeDirectory = AppContext.BaseDirectory;
            string settingsPath = SettingsService.GetSettingsPath(SettingsService.DetectRunMode(exeDirectory), exeDirectory);
            AppSettings settings = SettingsService.Load(settingsPath);
            // Writing the defaults on first run gives the user a file to edit.
            if (!File.Exists(settingsPath)) SettingsService.Save(settings, settingsPath);

            _overlay = new OverlayWindow(settings);
            _overlay.Show();
            _overlay.StartRendering();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _overlay?.StopRendering();
            _overlay?.Cleanup();
            base.OnExit(e);
        }
    }
}
