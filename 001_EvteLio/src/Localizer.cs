/// <summary>
/// Game texts by key, through the loaded localization; a key with no text comes back as itself.
/// </summary>
public static class Localizer
{
    public static string GetText(string key)
    {
        return Localization.Get(key);
    }
}
