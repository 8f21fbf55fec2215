/*
 * Harmony prefix on AbilityGrid.Awake that adds one extra entry to the ability picker's sprite
 * list. It clones the teleport entry's game object, clears that object's cast event and gives it a
 * fixed cooldown. The entry is named "Bot-L", so AbilityProfiles.For resolves it to the "bot-l"
 * profile.
 */
using BoplFixedMath;

namespace BoplBotl;

// Adds the bots' own ability to the picker as a copy of Teleport's prefab: Teleport is an
// InstantAbility, so the copy casts on button down.
[HarmonyLib.HarmonyPatch(typeof(AbilityGrid), "Awake")]
static class AbilityGrid_Awake_Patch
{
    public const string AbilityName = "Bot-L";
    private const string TemplateName = "teleport";

    private static readonly Fix Cooldown = (Fix)15;

    /// <summary>
    /// Set only once the entry is known to exist. A failed template lookup returns with it still
    /// false, so the next Awake tries again.
    /// </summary>
    private static bool _added = false;

    public static void Prefix(AbilityGrid __instance)
    {
        if (_added) return;

        var list = __instance.abilityIcons;
        if (list == null || list.sprites == null) return;
        if (list.sprites.Exists(s => s.name == AbilityName)) { _added = true; return; }

        // Match ignores case, and entries with a null name are skipped.
        int template = list.sprites.FindIndex(s => s.name != null && s.name.ToLower() == TemplateName);
        if (template < 0) { Plugin.Log.LogError("Couldn't find " + TemplateName + " in the ability list"); return; }
        var spec = list.sprites[template];

        var clone = UnityEngine.Object.Instantiate(spec.associatedGameObject);
        // The clone must outlive scene changes because the list entry keeps pointing at it.
        UnityEngine.Object.DontDestroyOnLoad(clone);
        clone.name = AbilityName;

        var ability = clone.GetComponent<InstantAbility>();
        if (ability == null)
        {
            Plugin.Log.LogError(TemplateName + " isn't an instant ability, can't use it as a template");
            UnityEngine.Object.Destroy(clone);
            return;
        }
        // Drop whatever the template did on cast
        ability.funcOnEnter = new UnityEngine.Events.UnityEvent();
        ability.SetCoolDown(Cooldown);

        var icon = IconLoader.Load("BoplBotl.BotLIcon.png", spec.sprite);

        list.sprites.Add(new NamedSprite(AbilityName, icon, clone, true));
        _added = true;
        Plugin.Log.LogInfo("Added " + AbilityName + " (copied from " + spec.name + ")");
    }
}
