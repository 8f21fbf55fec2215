// Stand-in for the game's deterministic physics and simulation loop: rounded-rectangle bodies with
// real closest-point and ray-cast geometry, sticky platforms with their surface normal, fixed-point
// transforms, and the simulation tick that moves every slime under its player's input.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

public static class SceneBounds
{
    public static Fix WaterHeight;
}

public static class GameTime
{
    public static Fix FixedTimeStep;
}

public static class Constants
{
    public static bool isSpaceLevel;
}

public class FixTransform : MonoBehaviour
{
    public Vec2 position;

    public static T InstantiateFixed<T>(GameObject prefab, Vec2 position) where T : Component
    {
        return InstantiateFixed(prefab, position).GetComponent<T>();
    }

    public static GameObject InstantiateFixed(GameObject prefab, Vec2 position)
    {
        GameObject copy = Object.Instantiate(prefab);
        FixTransform fix = copy.GetComponent<FixTransform>();
        if(fix != null) fix.position = position;
        return copy;
    }
}

// A box given by its centre and its two half-axis vectors.
public struct OrientedBox
{
    public Vec2 center;
    public Vec2 right;
    public Vec2 up;
}

public struct RoundedRect
{
    public OrientedBox box;
    public Fix radius;

    public Vec2 Pos() => box.center;

    // The nearest point of the box inside the rounding.
    internal Vec2 ClosestOnBox(Vec2 point)
    {
        Vec2 offset = point - box.center;
        Vec2 rightAxis = Vec2.NormalizedSafe(box.right);
        Vec2 upAxis = Vec2.NormalizedSafe(box.up);
        Fix u = Clamp(Vec2.Dot(offset, rightAxis), Vec2.Magnitude(box.right));
        Fix v = Clamp(Vec2.Dot(offset, upAxis), Vec2.Magnitude(box.up));
        return box.center + rightAxis * u + upAxis * v;
    }

    // The nearest point of the shape: on its surface, or the point itself when it is inside.
    public Vec2 GetClosestPoint(Vec2 point)
    {
        Vec2 core = ClosestOnBox(point);
        Fix distance = Vec2.Magnitude(point - core);
        return distance <= radius ? point : core + (point - core) / distance * radius;
    }

    // The outward normal of the surface nearest a point outside the box.
    internal Vec2 NormalAt(Vec2 point) => Vec2.NormalizedSafe(point - ClosestOnBox(point));

    // Where a circle of the given radius rests on the surface nearest a point.
    internal Vec2 RestingPoint(Vec2 point, Fix circleRadius) => ClosestOnBox(point) + NormalAt(point) * (radius + circleRadius);

    internal Fix SignedDistance(Vec2 point) => Vec2.Magnitude(point - ClosestOnBox(point)) - radius;

    private static Fix Clamp(Fix value, Fix half) => value > half ? half : value < -half ? -half : value;
}

public struct PhysicsParent
{
    public int instanceId;
    public FixTransform fixTrans;
}

public struct RaycastInformation
{
    public bool hit;
    public Fix nearDist;

    public static implicit operator bool(RaycastInformation info) => info.hit;
}

public class RoundedRectBodies
{
    public List<PhysicsParent> physicsParents = new List<PhysicsParent>();
    public List<RoundedRect> colliders = new List<RoundedRect>();
    public int Length => colliders.Count;
}

// The level's physics world; a level scene holds one.
public class DetPhysics : MonoBehaviour
{
    private static DetPhysics _instance;
    private static int _nextId = 1;
    public RoundedRectBodies roundedRects = new RoundedRectBodies();

    public static DetPhysics Get() => _instance;

    private void Awake()
    {
        _instance = this;
    }

    public static bool IsActive(PhysicsParent pp) => pp.fixTrans != null && pp.fixTrans.gameObject.activeInHierarchy;

    public void AddRoundedRect(FixTransform body, RoundedRect shape)
    {
        roundedRects.physicsParents.Add(new PhysicsParent { instanceId = _nextId++, fixTrans = body });
        roundedRects.colliders.Add(shape);
    }

    // Marches along the ray by the distance to the nearest active body until it touches one.
    public RaycastInformation RaycastToClosestRoundedRect(Vec2 origin, Vec2 direction, Fix maxDistance)
    {
        Fix travelled = Fix.Zero;
        for(int step = 0; step < 256 && travelled <= maxDistance; step++)
        {
            Fix nearest = (Fix)1000000L;
            Vec2 point = origin + direction * travelled;
            for(int i = 0; i < roundedRects.Length; i++)
            {
                if(!IsActive(roundedRects.physicsParents[i])) continue;
                Fix distance = roundedRects.colliders[i].SignedDistance(point);
                if(distance < nearest) nearest = distance;
            }
            if(nearest < (Fix)0.001f) return new RaycastInformation { hit = true, nearDist = travelled };
            travelled += nearest;
        }
        return new RaycastInformation();
    }

    internal bool TryShapeOf(StickyRoundedRectangle sticky, out RoundedRect shape)
    {
        for(int i = 0; i < roundedRects.Length; i++)
        {
            if(roundedRects.physicsParents[i].fixTrans.gameObject == sticky.gameObject)
            {
                shape = roundedRects.colliders[i];
                return true;
            }
        }
        shape = default;
        return false;
    }

    // The first active sticky platform within touching distance of a circle, with its shape.
    internal StickyRoundedRectangle Touching(Vec2 center, Fix radius, out RoundedRect shape)
    {
        for(int i = 0; i < roundedRects.Length; i++)
        {
            PhysicsParent pp = roundedRects.physicsParents[i];
            shape = roundedRects.colliders[i];
            if(IsActive(pp) && shape.SignedDistance(center) <= radius)
            {
                StickyRoundedRectangle sticky = pp.fixTrans.GetComponent<StickyRoundedRectangle>();
                if(sticky != null) return sticky;
            }
        }
        shape = default;
        return null;
    }
}

public class StickyRoundedRectangle : MonoUpdatable
{
    // The outward normal of the surface under a body.
    public Vec2 currentNormal(PlayerBody body)
    {
        DetPhysics.Get().TryShapeOf(this, out RoundedRect shape);
        return shape.NormalAt(body.position);
    }
}

public static class Updater
{
    public static int SimulationTicks;

    public static void DestroyFix(GameObject go)
    {
        Object.Destroy(go);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TickSimulation()
    {
        SimulationTicks++;
        if(DetPhysics.Get() == null) return;
        foreach(SlimeController slime in Object.FindObjectsOfType<SlimeController>())
        {
            Player player = PlayerHandler.Get().GetPlayer(slime.playerNumber);
            PlayerPhysics physics = slime.GetComponent<PlayerPhysics>();
            if(player == null || physics == null) continue;
            physics.Step(player.Input);
            player.Position = slime.GetComponent<FixTransform>().position;
        }
    }
}
