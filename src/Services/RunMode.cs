namespace MouseFocusPro.Services
{
    /// <summary>Where the app is running from.</summary>
    public enum RunMode
    {
        /// <summary>Settings live next to the EXE (Search folder, USB stick).</summary>
        Portable,
        /// <summary>Settings live under %APPDATA%.</summary>
        Installed
    }
}
