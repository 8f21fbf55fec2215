using BoplFixedMath;
using HarmonyLib;
using UnityEngine;

namespace BoplBotl;

/// <summary>
/// Drives the bots' slimes by writing Player input.
/// </summary>
[HarmonyPatch(typeof(Updater), "TickSimulation")]
static class BotBrain
{
    /// <summary>Longest a cast is held, whatever its profile asks for.</summary>
    private const int MaxHoldTicks = 150;

    /// <summary>How long after using one ability before considering another - stops
    /// instant-cast abilities (dashes) being fired every single tick while the target is in
    /// range.</summary>
    private const int AfterUseTicks = 20;

    /// <summary>Ticks between two jumps.</summary>
    private const int JumpCooldownTicks = 45;

    /// <summary>How close to the launch point counts as standing at it.</summary>
    private static readonly Fix LaunchTolerance = (Fix)1.5f;

    /// <summary>With no jump to take, walk toward the target until this close.</summary>
    private static readonly Fix StopDistance = (Fix)14;
    private static readonly Fix JumpIfTargetAbove = (Fix)5;
    private static readonly Fix WaterMargin = (Fix)6;

    /// <summary>Won't cast into the space between a bot and its target if a teammate is in
    /// it.</summary>
    private static readonly Fix SafeShotRadius = (Fix)4;
    private static readonly Fix EyeHeight = (Fix)1;
    private static readonly Fix SightSlack = (Fix)2;

    private static readonly Fix CloseEnough = (Fix)4;
    /// <summary>Recompute the walk-around direction only when the goal has moved this far.</summary>
    private static readonly Fix NewGoalDistance = (Fix)3;

    /// <summary>Must move this far (units/tick) while holding a direction or it counts as a
    /// wedge.</summary>
    private static readonly Fix StuckMovePerTick = (Fix)0.02f;
    private const int StuckTicksBeforeJump = 20;

    private static readonly AccessTools.FieldRef<SlimeController, Fix[]> CooldownTimers =
        AccessTools.FieldRefAccess<SlimeController, Fix[]>("abilityCooldownTimers");
    private static readonly System.Func<SlimeController, int, bool> IsAbilityReady =
        AccessTools.MethodDelegate<System.Func<SlimeController, int, bool>>(
            AccessTools.Method(typeof(SlimeController), "isAbilityReady"));
    private static readonly System.Func<SlimeController, int, bool> IsAbilityCastable =
        AccessTools.MethodDelegate<System.Func<SlimeController, int, bool>>(
            AccessTools.Method(typeof(SlimeController), "isAbilityCastable"));

    /// <summary>
    /// Runs ahead of every simulation tick and writes each bot's input for that tick.
    /// </summary>
    public static void Prefix()
    {
        var bots = BotManager.BotIds;
        var lobbyBots = LobbyBots.Ids;
        if (bots.Count == 0 && lobbyBots.Count == 0)
            return;
        if (GameSession.inMenus || DetPhysics.Get() == null)
            return;
        if (GameSessionHandler.HasGameEnded())
        {
            // Once the game has ended, lobby bots only have their inputs released and do no
            // thinking.
            LobbyBots.ReleaseInputs();
            return;
        }

        // Called once per tick, before any bot thinks.
        Navigator.Refresh();
        for (int k = 0; k < lobbyBots.Count; k++)
            if (LobbyBots.TryGet(lobbyBots[k], out var lb)) ThinkIfAlive(lobbyBots[k], lb);

        for (int k = 0; k < bots.Count; k++)
        {
            if (!BotManager.TryGet(bots[k], out var state)) continue;
            ThinkIfAlive(bots[k], state);
        }
    }

    static void ThinkIfAlive(int id, BotState state)
    {
        var bot = PlayerHandler.Get().GetPlayer(id);
        if (bot == null || !bot.IsAlive || state.Slime == null || state.Slime.IsDestroyed) return;
        Think(bot, state);
    }

    static void Think(Player bot, BotState state)
    {
        // Counters tick down first, so a cooldown of N set now lets the bot act again N ticks
        // later.
        if (state.ShotCooldownTicks > 0) state.ShotCooldownTicks--;
        if (state.JumpCooldownTicks > 0) state.JumpCooldownTicks--;

        Vec2 stick = Vec2.zero;
        bool jump = false;
        int ability = -1;

        var me = bot.Position;
        // The player can still count as alive while its slime is inactive. That case gets no
        // ground and no new casts.
        bool dead = !state.Slime.gameObject.activeInHierarchy;
        bool grounded = !dead && state.Physics != null && state.Physics.IsGrounded();

        var target = FindNearestEnemy(bot, me);

        // A cast already in progress keeps going until its hold is done
        if (state.ActiveSlot >= 0)
        {
            state.ActiveTicks++;
            stick = AimFor(state.ActiveProfile, me, target);

            // Whichever limit comes first ends the hold. Missile ends at 90, and a hold of 200
            // would end at 150.
            if (state.ActiveTicks < state.ActiveProfile.HoldTicks && state.ActiveTicks < MaxHoldTicks)
            {
                ability = state.ActiveSlot;
            }
            else
            {
                // Hold done - letting go of the button releases the cast
                state.ActiveSlot = -1;
                state.ShotCooldownTicks = AfterUseTicks;
            }
        }
        else if (target != null && !dead)
        {
            var toTarget = target.Position - me;
            Fix distance = Vec2.Magnitude(toTarget);

            int pick = state.ShotCooldownTicks == 0 ? PickAbility(bot, state, me, target, distance) : -1;
            if (pick >= 0)
            {
                state.ActiveSlot = pick;
                state.ActiveTicks = 1;
                ability = pick;
                // The profile is read once at the start, and the whole hold follows it.
                state.ActiveProfile = AbilityProfiles.For(state.Slime.abilities[pick]);
                stick = AimFor(state.ActiveProfile, me, target);
            }
            else if (grounded)
            {
                Navigate(state, me, target, toTarget, distance, ref stick, ref jump);
            }
            else
            {
                // In the air: steer for the platform the last jump was aimed at, or else the target
                Vec2 goal = target.Position;
                if (state.AirGoal != null && Navigator.TryClosestPointOn(state.AirGoal, me, out var onGoal))
                    goal = onGoal;
                stick = Horizontal(goal.x - me.x);
            }
        }

        // Airborne near the water with nowhere to go - head back toward the middle
        if (!grounded && !dead && state.AirGoal == null && me.y < SceneBounds.WaterHeight + WaterMargin)
            stick = Horizontal(-me.x);

        // Runs after the water check, which only applies in the air anyway. The tick that jumps
        // keeps the goal it just set.
        if (grounded && !jump) state.AirGoal = null;

        // Slots 0 to 2 map to the three ability buttons. A value of -1 presses none, which
        // releases any held cast.
        bot.ForceSetInputProfile(false, false, jump, ability == 0, ability == 1, ability == 2,
            Player.InputProfile.JoyStickAngleByteFromVector(stick), false, false, false, false);
    }

    // ---- navigation -------------------------------------------------------

    static void Navigate(BotState state, Vec2 me, Player target, Vec2 toTarget, Fix distance,
        ref Vec2 stick, ref bool jump)
    {
        var ground = state.Physics.getAttachedGround();
        var targetGround = Navigator.PlatformNear(target.Position, false);
        Navigator.Jump hop = null;
        // A planned hop needs both platforms known and different.
        if (ground != null && targetGround != null && ground != targetGround)
            hop = Navigator.FirstJump(ground, targetGround, state.Physics);

        if (hop != null)
        {
            // The jump needs the bot within 1.5 units of the launch point and the jump cooldown
            // clear. Until then it walks to the launch point.
            if (Vec2.Magnitude(hop.LaunchPos - me) < LaunchTolerance && state.JumpCooldownTicks == 0)
            {
                jump = true;
                state.AirGoal = hop.To;
                state.JumpCooldownTicks = JumpCooldownTicks;
                state.StuckTicks = 0;
            }
            else
            {
                stick = WalkAround(state, ground, me, hop.LaunchPos);
            }
        }
        else if (ground != null && ground == targetGround)
        {
            if (distance > CloseEnough)
                stick = WalkAround(state, ground, me, target.Position);
        }
        else if (distance > StopDistance)
        {
            stick = Horizontal(toTarget.x);
            if (toTarget.y > JumpIfTargetAbove && state.JumpCooldownTicks == 0)
            {
                jump = true;
                state.JumpCooldownTicks = JumpCooldownTicks;
            }
        }

        // Stuck means the stick is pushed but the bot moved less than 0.02 since the last Navigate
        // tick. After 20 such ticks it jumps.
        if (Vec2.Magnitude(stick) > Fix.Zero && Vec2.Magnitude(me - state.LastPos) < StuckMovePerTick)
            state.StuckTicks++;
        else
            state.StuckTicks = 0;
        state.LastPos = me;

        if (state.StuckTicks >= StuckTicksBeforeJump && state.JumpCooldownTicks == 0)
        {
            jump = true;
            state.JumpCooldownTicks = JumpCooldownTicks;
            state.StuckTicks = 0;
        }
    }

    /// <summary>Walks along the platform's surface, keeping one direction around it until
    /// the goal or the platform changes.</summary>
    static Vec2 WalkAround(BotState state, StickyRoundedRectangle platform, Vec2 me, Vec2 goal)
    {
        // Without a centre, the bot heads straight for the goal.
        if (!Navigator.TryCenter(platform, out var center))
            return Vec2.NormalizedSafe(goal - me);

        // The direction is kept until the platform changes or the goal moves more than 3. This
        // keeps the bot from reversing every tick.
        if (state.CircleDir == 0 || state.CirclePlatform != platform
            || Vec2.Magnitude(goal - state.CircleGoal) > NewGoalDistance)
        {
            var fromCenter = me - center;
            var toGoal = goal - center;
            // Centre (0,0), bot (1,0), goal (0,1) gives a cross of 1. The direction becomes -1, so
            // the bot walks along -tangent, which is (0,1) when the normal is (1,0). That is the
            // shorter way round.
            Fix cross = fromCenter.x * toGoal.y - fromCenter.y * toGoal.x;
            state.CircleDir = cross > Fix.Zero ? -1 : 1;
            state.CirclePlatform = platform;
            state.CircleGoal = goal;
        }

        var normal = platform.currentNormal(state.Body);
        var tangent = new Vec2(normal.y, -normal.x);
        return state.CircleDir > 0 ? tangent : -tangent;
    }

    static Vec2 Horizontal(Fix dx)
    {
        // Within 0.3 units the stick stays centred, so the bot doesn't flip left and right over
        // the goal.
        if (Fix.Abs(dx) < (Fix)0.3f) return Vec2.zero;
        return new Vec2(dx > Fix.Zero ? Fix.One : -Fix.One, Fix.Zero);
    }

    // ---- abilities --------------------------------------------------------

    /// <summary>Which of the three cast slots to press now, or -1. Escapes are preferred,
    /// then attacks, then self casts.</summary>
    static int PickAbility(Player bot, BotState state, Vec2 me, Player target, Fix distance)
    {
        var slime = state.Slime;
        if (slime.abilities == null || CooldownTimers(slime) == null) return -1;

        // Only the first three slots are considered, matching the three buttons sent as input.
        int n = slime.abilities.Count < 3 ? slime.abilities.Count : 3;
        // Escape beats Attack beats Self. Within one kind, the lower slot wins.
        foreach (AbilityUse use in new[] { AbilityUse.Escape, AbilityUse.Attack, AbilityUse.Self })
        {
            for (int i = 0; i < n; i++)
            {
                AbilityMonoBehaviour a = slime.abilities[i];
                if (a == null || a.IsDestroyed) continue;

                var profile = AbilityProfiles.For(a);
                if (profile.Use == use && IsAbilityReady(slime, i) && IsAbilityCastable(slime, i)
                    && WantsToUse(bot, profile, me, target, distance))
                    return i;
            }
        }
        return -1;
    }

    static bool WantsToUse(Player bot, AbilityProfile profile, Vec2 me, Player target, Fix distance)
    {
        switch (profile.Use)
        {
            case AbilityUse.Attack:
                if (distance < profile.MinRange || distance > profile.MaxRange) return false;
                if (profile.NeedsSight && !HasLineOfSight(me, target.Position, distance)) return false;
                // The teammate check only applies when the aim is AtTarget.
                if (profile.Aim == AbilityAim.AtTarget && TeammateInLineOfFire(bot, me, target.Position))
                    return false;
                return true;
            case AbilityUse.Escape:
            case AbilityUse.Self:
                return distance <= profile.MaxRange;
            default:
                return false;
        }
    }

    static Vec2 AimFor(AbilityProfile profile, Vec2 me, Player target)
    {
        if (profile == null) return Vec2.zero;

        switch (profile.Aim)
        {
            case AbilityAim.Up:
                return Vec2.up;
            case AbilityAim.Down:
                return Vec2.down;
            case AbilityAim.None:
                return Vec2.zero;
            default:
                if (target == null) return Vec2.zero;
                var toTarget = target.Position - me;
                if (profile.Aim == AbilityAim.AwayFromTarget)
                    return Vec2.NormalizedSafe(new Vec2(-toTarget.x, Fix.Abs(toTarget.x) * (Fix)0.3f));
                Fix dist = Vec2.Magnitude(toTarget);
                return Vec2.NormalizedSafe(new Vec2(toTarget.x, toTarget.y + dist * profile.Lob));
        }
    }

    /// <summary>Don't cast into the space between a bot and its target if a teammate is in it</summary>
    static bool TeammateInLineOfFire(Player bot, Vec2 from, Vec2 to)
    {
        var players = PlayerHandler.Get().PlayerList();
        Vec2 along = to - from;
        Fix len2 = Vec2.SqrMagnitude(along);
        if (len2 == Fix.Zero) return false;

        for (int i = 0; i < players.Count; i++)
        {
            var p = players[i];
            if (p == bot || !p.IsAlive || p.Team != bot.Team) continue;

            // Distance from the shot's line, using the nearest point on the segment
            Fix t = Vec2.Dot(p.Position - from, along) / len2;
            if (t < Fix.Zero) t = Fix.Zero; else if (t > Fix.One) t = Fix.One;
            var nearest = from + along * t;
            // Squared comparison: inside radius 4 means a squared distance under 16.
            if (Vec2.SqrMagnitude(p.Position - nearest) < SafeShotRadius * SafeShotRadius)
                return true;
        }
        return false;
    }

    static bool HasLineOfSight(Vec2 from, Vec2 to, Fix distance)
    {
        // The ray starts 1 unit above the bot's position.
        var eye = from + new Vec2(Fix.Zero, EyeHeight);
        var delta = to - eye;
        Fix len = Vec2.Magnitude(delta);
        if (len == Fix.Zero) return true;

        var hit = DetPhysics.Get().RaycastToClosestRoundedRect(eye, delta / len, len);
        // A hit within the last 2 units before the target, such as the ground under it, still
        // counts as a clear view.
        return !(bool)hit || hit.nearDist > len - SightSlack;
    }

    static Player FindNearestEnemy(Player bot, Vec2 me)
    {
        var players = PlayerHandler.Get().PlayerList();
        Player best = null;
        Fix bestDist = Fix.Zero;
        for (int i = 0; i < players.Count; i++)
        {
            var p = players[i];
            // Teammates are skipped, and so is the bot itself. On equal distances the earlier
            // player in the list wins.
            if (!p.IsAlive || p.Team == bot.Team) continue;
            Fix d = Vec2.SqrMagnitude(p.Position - me);
            if (best == null || d < bestDist) { best = p; bestDist = d; }
        }
        return best;
    }
}
