/*
 * Gives the bots a per-ability playbook: when to cast, where to aim, the distance window, how many
 * ticks to hold the button, how much to lob and whether sight is needed. For() turns an ability
 * object's name into a lookup key and reads a fixed table. Null or unlisted abilities share one
 * default profile. Table entries that leave Use or Aim unset take those enums' zero values.
 */
using System.Collections.Generic;
using BoplFixedMath;

namespace BoplBotl;

/// <summary>How a bot uses one ability: when, where it aims, at what range and how long
/// the button is held.</summary>
class AbilityProfile
{
    /// <summary>
    /// BotBrain considers Escape, then Attack, then Self. Any other value, such as Never, is never
    /// picked.
    /// </summary>
    public AbilityUse Use;
    /// <summary>
    /// AimFor handles Up, Down and None as fixed directions and AwayFromTarget as a backward hop.
    /// Every other value aims at the target, lifted by Lob.
    /// </summary>
    public AbilityAim Aim;
    /// <summary>
    /// MinRange is checked only for Attack. Escape and Self check only MaxRange, so 1000 there
    /// means nearly any distance.
    /// </summary>
    public Fix MinRange = Fix.Zero;
    public Fix MaxRange = (Fix)25;
    /// <summary>
    /// Ticks the button stays pressed, capped at 150 by BotBrain. Letting go ends the cast.
    /// </summary>
    public int HoldTicks = 20;
    /// <summary>
    /// Upward aim added per unit of distance. At 20 units with Lob 0.25, the aim becomes (dx, dy +
    /// 5), then normalized.
    /// </summary>
    public Fix Lob = Fix.Zero;
    /// <summary>
    /// When true, Attack needs a clear ray from one unit above the bot to the target, with two
    /// units of slack at the far end.
    /// </summary>
    public bool NeedsSight = true;
}

static class AbilityProfiles
{
    /// <summary>
    /// One shared instance, so editing its fields changes every unlisted ability.
    /// </summary>
    private static readonly AbilityProfile Default = new AbilityProfile();

    // Keyed by the ability object's name, lower case and without "(Clone)"
    private static readonly Dictionary<string, AbilityProfile> Profiles = new Dictionary<string, AbilityProfile>
    {
        ["bow"] = new AbilityProfile { MaxRange = (Fix)45, HoldTicks = 40, Lob = (Fix)0.12f },
        ["grenade"] = new AbilityProfile { MaxRange = (Fix)30, HoldTicks = 25, Lob = (Fix)0.35f, NeedsSight = false },
        ["rock"] = new AbilityProfile { MaxRange = (Fix)25, HoldTicks = 20, Lob = (Fix)0.25f },
        ["throw"] = new AbilityProfile { MaxRange = (Fix)25, HoldTicks = 20, Lob = (Fix)0.2f },
        ["missile"] = new AbilityProfile { MaxRange = (Fix)60, HoldTicks = 90, NeedsSight = false },
        ["black hole"] = new AbilityProfile { MaxRange = (Fix)25, HoldTicks = 30 },
        ["beam"] = new AbilityProfile { MaxRange = (Fix)60, HoldTicks = 40 },
        ["blink gun"] = new AbilityProfile { MaxRange = (Fix)40, HoldTicks = 5 },
        ["shrink ray"] = new AbilityProfile { MaxRange = (Fix)40, HoldTicks = 5 },
        ["growth ray"] = new AbilityProfile { MaxRange = (Fix)40, HoldTicks = 5 },
        ["duplicator"] = new AbilityProfile { MaxRange = (Fix)40, HoldTicks = 5 },
        ["magnet gun"] = new AbilityProfile { MaxRange = (Fix)30, HoldTicks = 30 },
        ["gust"] = new AbilityProfile { MaxRange = (Fix)12, HoldTicks = 5 },
        ["push"] = new AbilityProfile { MaxRange = (Fix)10, HoldTicks = 5 },
        ["spike"] = new AbilityProfile { MaxRange = (Fix)8, HoldTicks = 5, Aim = AbilityAim.None },
        ["tesla coil"] = new AbilityProfile { MaxRange = (Fix)15, HoldTicks = 5, Aim = AbilityAim.None, NeedsSight = false },
        ["mine"] = new AbilityProfile { MaxRange = (Fix)25, HoldTicks = 5, Aim = AbilityAim.None, NeedsSight = false },
        ["meteor"] = new AbilityProfile { MaxRange = (Fix)15, HoldTicks = 10, Aim = AbilityAim.Down, NeedsSight = false },
        ["drill"] = new AbilityProfile { MaxRange = (Fix)15, HoldTicks = 40 },
        ["roll"] = new AbilityProfile { MaxRange = (Fix)15, HoldTicks = 30 },
        ["dash"] = new AbilityProfile { Use = AbilityUse.Escape, Aim = AbilityAim.AwayFromTarget, MaxRange = (Fix)6, HoldTicks = 3 },
        ["superdash"] = new AbilityProfile { Use = AbilityUse.Escape, Aim = AbilityAim.AwayFromTarget, MaxRange = (Fix)6, HoldTicks = 3 },
        ["megadash"] = new AbilityProfile { Use = AbilityUse.Escape, Aim = AbilityAim.AwayFromTarget, MaxRange = (Fix)6, HoldTicks = 3 },
        ["updash"] = new AbilityProfile { Use = AbilityUse.Escape, Aim = AbilityAim.Up, MaxRange = (Fix)6, HoldTicks = 3 },
        ["invisibility"] = new AbilityProfile { Use = AbilityUse.Escape, Aim = AbilityAim.None, MaxRange = (Fix)20, HoldTicks = 3 },
        ["smoke"] = new AbilityProfile { Use = AbilityUse.Escape, Aim = AbilityAim.None, MaxRange = (Fix)12, HoldTicks = 3 },
        ["time stop"] = new AbilityProfile { Use = AbilityUse.Self, Aim = AbilityAim.None, MaxRange = (Fix)30, HoldTicks = 3 },
        ["revival"] = new AbilityProfile { Use = AbilityUse.Self, Aim = AbilityAim.None, MaxRange = (Fix)1000, HoldTicks = 3 },
        ["bot-l"] = new AbilityProfile { Use = AbilityUse.Self, Aim = AbilityAim.None, MaxRange = (Fix)1000, HoldTicks = 3 },
        ["teleport"] = new AbilityProfile { Use = AbilityUse.Never },
        ["grappling hook"] = new AbilityProfile { Use = AbilityUse.Never },
        ["platform"] = new AbilityProfile { Use = AbilityUse.Never },
        ["engine"] = new AbilityProfile { Use = AbilityUse.Never },
    };

    public static AbilityProfile For(AbilityMonoBehaviour ability)
    {
        if (ability == null) return Default;
        // For example, "Bow(Clone)" becomes "bow". Trim removes any spaces left around the cut
        // suffix.
        string key = ability.gameObject.name.Replace("(Clone)", "").Trim().ToLower();
        return Profiles.TryGetValue(key, out var profile) ? profile : Default;
    }
}
