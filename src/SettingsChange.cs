/// <summary>
/// Raised by ClientSettings with the setting's name ("sound", "music") and its new value.
/// </summary>
public delegate void SettingsChange(string change, object args);
