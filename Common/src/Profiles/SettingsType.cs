namespace Mars.Common.Profiles
{
    /// <summary>
    /// How the program that hosts a module keeps a setting: once for the module, or in each user
    /// profile.
    /// </summary>
    public enum SettingsType
    {
        ModuleGeneral,
        User
    }
}
