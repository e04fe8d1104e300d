/*
 * Stand-in for the in-game inspector's settings (UnityExplorer.Config), which can't be had here: the
 * one setting that the mod sets.
 */
namespace UnityExplorer.Config
{
    public class ConfigElement<T>
    {
        public T Value;
    }

    public static class ConfigManager
    {
        public static ConfigElement<bool> Hide_On_Startup = new ConfigElement<bool>();
    }
}
