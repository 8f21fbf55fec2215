using System.Collections.Generic;
using BoplFixedMath;

namespace BoplBotl
{
    // Terrain-aware movement planning: which platform a bot stands on, and the first jump of a
    // breadth-first route to another platform. Each jump is proven by simulating it, and the jumps
    // found from a platform are cached for CacheTicks simulation ticks.
    internal static class Navigator
    {
        private static readonly Fix MaxHorizontalGap = (Fix)50;   // gap between the platform edges
        private static readonly Fix MaxRise = (Fix)20;            // the target's surface above ours
        private static readonly Fix LandSlack = (Fix)0.3f;        // arriving this close counts as landed
        private static readonly Fix ProbeDistance = (Fix)100;     // outside every rounded corner
        private static readonly Fix TopEdgeFraction = (Fix)0.8f;  // probe near the top edge
        private static readonly Fix NearPlatformDistance = (Fix)4; // closer than this counts as standing on it

        private class Platform
        {
            public StickyRoundedRectangle Sticky;
            public RoundedRect Shape;
            public Fix HalfWidth;
            public Fix HalfHeight;
        }

        private static readonly List<Platform> Platforms = new List<Platform>();
        private static readonly Dictionary<int, StickyRoundedRectangle> StickyById =
            new Dictionary<int, StickyRoundedRectangle>();
        private static readonly Dictionary<StickyRoundedRectangle, CachedJumps> JumpCache =
            new Dictionary<StickyRoundedRectangle, CachedJumps>();
        private const int CacheTicks = 120;    // simulation ticks between re-simulations
        private const int MaxSimTicks = 150;   // cap on the simulated airtime
        private const int MaxSearchNodes = 40; // cap on platforms expanded per search
        private static int _refreshedTick = -1;

        // Rebuilds the platform list once per simulation tick from the active rounded-rect bodies
        // that carry a StickyRoundedRectangle.
        public static void Refresh()
        {
            // Later calls in the same tick return here, so every bot sees the same platform list
            // for that tick.
            if (_refreshedTick == Updater.SimulationTicks) return;
            _refreshedTick = Updater.SimulationTicks;

            Platforms.Clear();
            var rects = DetPhysics.Get().roundedRects;
            for (int i = 0; i < rects.Length; i++)
            {
                var pp = rects.physicsParents[i];
                if (!DetPhysics.IsActive(pp)) continue;
                StickyRoundedRectangle sticky = GetSticky(pp);
                if (sticky == null || sticky.IsDestroyed) continue;
                RoundedRect shape = rects.colliders[i];
                // HalfWidth and HalfHeight are the axis-aligned half extents of the possibly
                // rotated box plus its corner radius. For example, right (3,0), up (0,1) and
                // radius 0.5 give 3.5 by 1.5.
                Platforms.Add(new Platform
                {
                    Sticky = sticky,
                    Shape = shape,
                    HalfWidth = Fix.Abs(shape.box.right.x) + Fix.Abs(shape.box.up.x) + shape.radius,
                    HalfHeight = Fix.Abs(shape.box.right.y) + Fix.Abs(shape.box.up.y) + shape.radius,
                });
            }
        }

        // Drops every platform, sticky lookup and cached jump.
        public static void Reset()
        {
            Platforms.Clear();
            StickyById.Clear();
            JumpCache.Clear();
            // -1 never equals a tick count, so the next Refresh rebuilds even if the tick hasn't
            // moved.
            _refreshedTick = -1;
        }

        // The platform with the nearest surface; with mustBeTouching, only one within NearPlatformDistance.
        public static StickyRoundedRectangle PlatformNear(Vec2 pos, bool mustBeTouching)
        {
            Platform nearest = null;
            Fix nearestDistance = Fix.Zero;
            for (int i = 0; i < Platforms.Count; i++)
            {
                Fix distance = Vec2.Magnitude(Platforms[i].Shape.GetClosestPoint(pos) - pos);
                // The strict comparison keeps the earlier platform on a tie.
                if (nearest == null || distance < nearestDistance)
                {
                    nearest = Platforms[i];
                    nearestDistance = distance;
                }
            }
            // With no platforms listed this is always null.
            if (nearest == null || (mustBeTouching && nearestDistance > NearPlatformDistance)) return null;
            return nearest.Sticky;
        }

        public static bool TryCenter(StickyRoundedRectangle sticky, out Vec2 center)
        {
            Platform platform = Find(sticky);
            center = platform != null ? platform.Shape.Pos() : Vec2.zero;
            return platform != null;
        }

        public static bool TryClosestPointOn(StickyRoundedRectangle sticky, Vec2 pos, out Vec2 closest)
        {
            Platform platform = Find(sticky);
            closest = platform != null ? platform.Shape.GetClosestPoint(pos) : Vec2.zero;
            return platform != null;
        }

        internal class Jump
        {
            public StickyRoundedRectangle To;
            public Vec2 LaunchPos; // where to jump from
        }

        // The first jump along a breadth-first route to `to`. Null when no route is found within
        // MaxSearchNodes platforms.
        public static Jump FirstJump(StickyRoundedRectangle from, StickyRoundedRectangle to, PlayerPhysics physics)
        {
            if (from == null || to == null || from == to) return null;
            Platform start = Find(from);
            if (start == null || Find(to) == null) return null;

            // Maps each reached platform to the first jump out of `from` on its route, not to the
            // jump that reached it.
            var firstJump = new Dictionary<StickyRoundedRectangle, Jump>();
            var queue = new Queue<StickyRoundedRectangle>();
            var visited = new HashSet<StickyRoundedRectangle> { from };
            queue.Enqueue(from);
            int nodes = 0;
            // Counts expanded platforms, not queued ones. Once 40 are expanded the search gives up
            // with null even if the queue isn't empty.
            while (queue.Count > 0 && nodes < MaxSearchNodes)
            {
                StickyRoundedRectangle current = queue.Dequeue();
                nodes++;
                List<Jump> jumps = JumpsFrom(current, physics);
                for (int i = 0; i < jumps.Count; i++)
                {
                    StickyRoundedRectangle next = jumps[i].To;
                    // A platform is marked when it is first queued, so breadth-first order keeps
                    // its fewest-jumps route.
                    if (visited.Contains(next)) continue;
                    visited.Add(next);
                    // Direct neighbours store their own jump, and everything further out inherits
                    // its parent's, so the answer is the first hop.
                    firstJump[next] = current == from ? jumps[i] : firstJump[current];
                    if (next == to) return firstJump[next];
                    queue.Enqueue(next);
                }
            }
            return null;
        }

        private class CachedJumps
        {
            public int Tick;
            public List<Jump> Jumps;
        }

        // Every platform this platform is proven to jump to, with where to launch from. Filtered by
        // rough geometry before simulating.
        private static List<Jump> JumpsFrom(StickyRoundedRectangle sticky, PlayerPhysics physics)
        {
            CachedJumps cached;
            // Reused for fewer than CacheTicks ticks. An entry made at tick 300 serves through 419
            // and is rebuilt at 420.
            if (JumpCache.TryGetValue(sticky, out cached) && Updater.SimulationTicks - cached.Tick < CacheTicks)
                return cached.Jumps;

            var jumps = new List<Jump>();
            Platform from = Find(sticky);
            if (from != null)
            {
                for (int i = 0; i < Platforms.Count; i++)
                {
                    Platform to = Platforms[i];
                    if (to == from || !WorthTrying(from, to)) continue;
                    Vec2 launch;
                    if (TryFindLaunch(from, to, physics, out launch))
                        jumps.Add(new Jump { To = to.Sticky, LaunchPos = launch });
                }
            }
            // Empty results are cached too, so a platform with no jumps isn't re-simulated on
            // every search.
            JumpCache[sticky] = new CachedJumps { Tick = Updater.SimulationTicks, Jumps = jumps };
            return jumps;
        }

        // The target's surface edge must sit within reach of ours: a horizontal gap below
        // MaxHorizontalGap and a rise below MaxRise.
        private static bool WorthTrying(Platform from, Platform to)
        {
            Vec2 fromCenter = from.Shape.Pos();
            Vec2 toCenter = to.Shape.Pos();
            // The gap is negative when the platforms overlap horizontally. Centers 0 and 30 with
            // half widths 5 and 10 give a gap of 15.
            Fix gap = Fix.Abs(toCenter.x - fromCenter.x) - from.HalfWidth - to.HalfWidth;
            // The target's bottom minus our top. This is negative when the target sits lower.
            Fix rise = (toCenter.y - to.HalfHeight) - (fromCenter.y + from.HalfHeight);
            return gap < MaxHorizontalGap && rise < MaxRise;
        }

        // Where to launch from: tries points around the platform's surface, the target's side first,
        // and keeps the first whose simulated jump reaches the target.
        private static bool TryFindLaunch(Platform from, Platform to, PlayerPhysics physics, out Vec2 launch)
        {
            Vec2 fromCenter = from.Shape.Pos();
            // A target straight above or below counts as being on the right.
            Fix side = to.Shape.Pos().x >= fromCenter.x ? Fix.One : -Fix.One;
            Fix nearEdgeX = from.HalfWidth * TopEdgeFraction;
            // Order matters because the first success wins: our top near the target-side edge,
            // then top center, target-facing side, far top edge, bottom, far side.
            Vec2[] probes =
            {
                new Vec2(fromCenter.x + side * nearEdgeX, fromCenter.y + ProbeDistance),
                new Vec2(fromCenter.x, fromCenter.y + ProbeDistance),
                new Vec2(fromCenter.x + side * ProbeDistance, fromCenter.y),
                new Vec2(fromCenter.x - side * nearEdgeX, fromCenter.y + ProbeDistance),
                new Vec2(fromCenter.x, fromCenter.y - ProbeDistance),
                new Vec2(fromCenter.x - side * ProbeDistance, fromCenter.y),
            };
            for (int i = 0; i < probes.Length; i++)
            {
                Vec2 surface = from.Shape.GetClosestPoint(probes[i]);
                // The normal points out of the surface toward the probe. The start sits radius
                // plus slack along it, so the bot's circle begins clear of the platform.
                Vec2 normal = Vec2.NormalizedSafe(probes[i] - surface);
                Vec2 start = surface + normal * (physics.radius + LandSlack);
                if (SimulateJump(start, normal, from, to, physics))
                {
                    launch = start;
                    return true;
                }
            }
            launch = Vec2.zero;
            return false;
        }

        // Simulates the bot's airtime from a launch point while steering toward the target; true when
        // it comes within reach of the target's surface, false when it falls back onto the origin,
        // drops below the water or runs out of ticks. Gravity is halved on a space level.
        private static bool SimulateJump(Vec2 start, Vec2 normal, Platform from, Platform to, PlayerPhysics physics)
        {
            // A top surface (normal.y 1) gives 2 over the factor, and an underside gives 0. With a
            // factor of 2, a top gives 1 and a side 0.5. The clamps keep it in 0..1.
            Fix jumpStrength = (normal.y + Fix.One) / physics.jumpNormalScaleFactor;
            if (jumpStrength > Fix.One) jumpStrength = Fix.One;
            if (jumpStrength < Fix.Zero) jumpStrength = Fix.Zero;
            Vec2 jumpVelocity = Vec2.up * jumpStrength * physics.jumpStrength
                + new Vec2(normal.x, Fix.Zero) * physics.jumpExtraXStrength * physics.jumpStrength;
            Vec2 pos = start + jumpVelocity * physics.extraJumpTeleportMultiplier;

            Fix gravity = physics.gravity_accel * (global::Constants.isSpaceLevel ? (Fix)0.5f : Fix.One);
            // The per-tick drag makes fall speed settle at gravity_maxFallSpeed minus gravity. A
            // max of 10 with gravity 1 settles at 9.
            Fix gravityStep = gravity / physics.gravity_maxFallSpeed;
            // With a push every tick, this drag makes horizontal speed settle exactly at
            // physics.Speed.
            Fix airStep = physics.airAccel / (physics.Speed + physics.airAccel);
            Fix dt = GameTime.FixedTimeStep;
            Fix touch = physics.radius + LandSlack;
            Fix waterHeight = SceneBounds.WaterHeight;

            for (int tick = 0; tick < MaxSimTicks; tick++)
            {
                Vec2 landing = to.Shape.GetClosestPoint(pos);
                Fix push = landing.x > pos.x ? Fix.One : -Fix.One;
                if (Fix.Abs(landing.x - pos.x) < LandSlack) push = Fix.Zero; // directly under it: descend straight down
                jumpVelocity.x += push * physics.airAccel;
                jumpVelocity.x -= airStep * jumpVelocity.x;
                jumpVelocity.y -= gravity;
                jumpVelocity.y -= gravityStep * jumpVelocity.y;
                pos = pos + jumpVelocity * dt;
                // Reaching the target is checked before the origin and water checks, so a path
                // that grazes both still counts.
                if (Vec2.Magnitude(to.Shape.GetClosestPoint(pos) - pos) <= touch) return true;
                // The first seven ticks are exempt so that leaving our own surface isn't read as
                // falling back onto it.
                if (tick > 6 && Vec2.Magnitude(from.Shape.GetClosestPoint(pos) - pos) <= physics.radius) return false;
                if (pos.y < waterHeight) return false; // drowning kills the bot before it can land
            }
            // Running out of MaxSimTicks counts as a miss.
            return false;
        }

        /// <summary>
        /// Null when the platform wasn't active in the last Refresh.
        /// </summary>
        private static Platform Find(StickyRoundedRectangle sticky)
        {
            for (int i = 0; i < Platforms.Count; i++)
                if (Platforms[i].Sticky == sticky) return Platforms[i];
            return null;
        }

        // Caches the GetComponent lookup per instance id.
        private static StickyRoundedRectangle GetSticky(PhysicsParent pp)
        {
            StickyRoundedRectangle sticky;
            // Null results are stored too, so bodies without the component are queried only once.
            // Entries stay until Reset.
            if (!StickyById.TryGetValue(pp.instanceId, out sticky))
            {
                sticky = pp.fixTrans.GetComponent<StickyRoundedRectangle>();
                StickyById[pp.instanceId] = sticky;
            }
            return sticky;
        }
    }
}
