/*
 * Holds the app's settings as a root object with one section per feature. Every property has an
 * initializer, so a newly constructed object is already a complete default configuration. The
 * overlay reads these values again on every render tick.
 */
namespace MouseFocusPro.Models
{
    public class AppSettings
    {
        public GeneralSettings General { get; set; } = new();
        public RingSettings Ring { get; set; } = new();
        public ZoomSettings Zoom { get; set; } = new();
        public SpotlightSettings Spotlight { get; set; } = new();
        public ClickEffectsSettings ClickEffects { get; set; } = new();
        public HotkeySettings Hotkeys { get; set; } = new();

        /// <summary>
        /// Same as calling the constructor: every section starts at the initializer values below.
        /// </summary>
        public static AppSettings CreateDefault() => new();
    }

    public class GeneralSettings
    {
        public bool StartWithWindows { get; set; }
        public bool StartMinimized { get; set; } = true;
        public bool ShowTrayIcon { get; set; } = true;
    }

    public class RingSettings
    {
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// The overlay parses this with WPF's ColorConverter and falls back to purple when the
        /// string does not parse.
        /// </summary>
        public string Color { get; set; } = "#8A4FFF";
        public double Diameter { get; set; } = 70;
        public double Thickness { get; set; } = 4;
        public double Opacity { get; set; } = 1.0;
        public bool GlowEnabled { get; set; } = true;
        public double GlowIntensity { get; set; } = 0.4;
        public bool HideWhenIdle { get; set; } = false;
        public bool SmoothFollow { get; set; } = true;
        /// <summary>
        /// The overlay clamps this to 0–0.95 and moves the ring by 1 − Smoothness of the remaining
        /// gap on each frame. For example, 0.25 closes 75% of the gap per tick.
        /// </summary>
        public double Smoothness { get; set; } = 0.25;
        public int IdleTimeoutMs { get; set; } = 2000;
    }

    public class ZoomSettings
    {
        public bool Enabled { get; set; } = true;
        public string Hotkey { get; set; } = "Ctrl";
        /// <summary>
        /// Values under 1 are treated as 1. With Diameter 120, a factor of 2.0 captures a 60-pixel
        /// square and stretches it over the 120-unit lens.
        /// </summary>
        public double Factor { get; set; } = 2.0;
        public double Diameter { get; set; } = 120;
        public bool ShowCrosshair { get; set; }
        public bool Animate { get; set; } = true;
    }

    public class SpotlightSettings
    {
        public bool Enabled { get; set; } = true;
        public string Hotkey { get; set; } = "Shift";
        public string Color { get; set; } = "#8A4FFF";
        public double Opacity { get; set; } = 0.5;
        public double Diameter { get; set; } = 180;
        public bool ShowBorder { get; set; } = true;
        public double BorderThickness { get; set; } = 3;
        public bool Animate { get; set; } = true;
    }

    public class ClickEffectsSettings
    {
        public bool LeftClickRipple { get; set; } = true;
        public bool RightClickRipple { get; set; } = true;
        public bool ScrollPulse { get; set; } = false;
    }

    public class HotkeySettings
    {
        public string ToggleRing { get; set; } = "Alt+H";
        public string ToggleZoom { get; set; } = "Alt+Z";
        public string ToggleSpotlight { get; set; } = "Alt+S";
        public string OpenSettings { get; set; } = "Alt+P";
    }
}
