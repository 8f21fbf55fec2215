using HarmonyLib;

namespace BoplBotl
{
    // Sound names that end in a bot's id are played under its owner's id instead.
    internal static class BlobSounds
    {
        public static void Remap(ref string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            int digits = name.Length;
            while (digits > 0 && char.IsDigit(name[digits - 1])) digits--;
            // At most six digits, which also keeps int.Parse within int range.
            if (digits == name.Length || name.Length - digits > 6) return; // no digits, or not a plain index
            BotState state;
            if (!BotManager.TryGet(int.Parse(name.Substring(digits)), out state)) return; // not a bot
            name = name.Substring(0, digits) + state.OwnerId;
        }
    }

    // Both Play overloads remap the name before the sound is looked up.
    [HarmonyPatch(typeof(AudioManager), nameof(AudioManager.Play), new System.Type[] { typeof(string), typeof(float) })]
    internal static class AudioManager_Play_Patch
    {
        // A prefix runs before the original, so the lookup sees the remapped name.
        public static void Prefix(ref string name) { BlobSounds.Remap(ref name); }
    }

    [HarmonyPatch(typeof(AudioManager), nameof(AudioManager.Play), new System.Type[] { typeof(string), typeof(float), typeof(float) })]
    internal static class AudioManager_PlayPitched_Patch
    {
        public static void Prefix(ref string name) { BlobSounds.Remap(ref name); }
    }
}
