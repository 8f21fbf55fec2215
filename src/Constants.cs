/*
 * Holds the plugin's identity strings and its startup banner. The id, name and version feed the
 * BepInPlugin attribute in Plugin, and the id also names the Harmony instance. The banner is
 * logged once from Plugin.Awake.
 */
namespace BoplBotl
{
    internal static class Constants
    {
        /// <summary>
        /// Passed to BepInPlugin as the plugin's version string.
        /// </summary>
        public const string ModVersion = "1.1.0";
        public const string ModAuthor = "Bravirel";
        /// <summary>
        /// Display name passed to BepInPlugin.
        /// </summary>
        public const string ModName = "BoplBotl";
        /// <summary>
        /// Also the BepInEx GUID and the Harmony id.
        /// </summary>
        public const string ModId = "com.Bravirel.BoplBotl";
        /// <summary>
        /// Each row is a literal line joined with \n and logged after a leading newline, so the
        /// frame lines up only while every row keeps the same width; backslashes are doubled as C#
        /// escapes.
        /// </summary>
        public const string Banner =
            "+-----------------------------------------------------------------------------------------------------------+\n" +
            "|                                                                                                           |\n" +
            "|  ______________  _______________ __    __  _____________  __   ________________ ______ _______            |\n" +
            "|  ___  ____/_  / / /_  ____/__  //_/    _ \\/ /_  __ \\_  / / /   ___  ____/___  / ___  / ___    |           |\n" +
            "|  __  /_   _  / / /_  /    __  ,<       __  /_  / / /  / / /    __  __/   __  /  __  /  __  /| |           |\n" +
            "|  _  __/   / /_/ / / /___  _  /| |      _  / / /_/ // /_/ /     _  /___   _  /____  /____  ___ |           |\n" +
            "|  /_/      \\____/  \\____/  /_/ |_|      /_/  \\____/ \\____/      /_____/   /_____//_____//_/  |_|           |\n" +
            "|                                                                                                           |\n" +
            "+-----------------------------------------------------------------------------------------------------------+";
    }
}
