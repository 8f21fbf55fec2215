// Stand-in for the game's slime (a player's body in a match): its abilities and their cooldowns,
// its sprite and collision parts, the revive effect that holds the empty player prefab, and a
// plain movement model for the simulation tick: walking along the platform it stands on, jumping
// off its surface, steering in the air under gravity and landing on the first platform it touches.
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

public class SlimeController : MonoUpdatable
{
    public int playerNumber;
    public List<AbilityMonoBehaviour> abilities = new List<AbilityMonoBehaviour>();
    public NamedSpriteList abilityIconsFull;
    public AbilityReadyIndicator[] AbilityReadyIndicators;
    // Time left before each ability slot can be cast again.
    public Fix[] abilityCooldownTimers = new Fix[3];

    public SpriteRenderer GetPlayerSprite() => GetComponent<SpriteRenderer>();

    public PlayerCollision GetPlayerCollision() => GetComponent<PlayerCollision>();

    public void ReSpawn(Vec2 position)
    {
        GetComponent<FixTransform>().position = position;
        gameObject.SetActive(true);
    }

    private bool isAbilityReady(int index) => abilityCooldownTimers[index] <= Fix.Zero;

    private bool isAbilityCastable(int index) => index < abilities.Count && abilities[index] != null && gameObject.activeInHierarchy;
}

public class PlayerBody : MonoUpdatable
{
    public Vec2 position => GetComponent<FixTransform>().position;
}

public class PlayerCollision : MonoUpdatable
{
    public ReviveEffect reviveEffectPrefab;
}

public class TeamColor
{
    public Color fill;
}

public class TeamColors
{
    public TeamColor[] teamColors;
}

public class ReviveEffect : MonoBehaviour
{
    public GameObject emptyPlayerPrefab;
    public GameObject[] AbilityReadyIndicators;
    public TeamColors teamColors;
}

public class PlayerPhysics : MonoUpdatable
{
    public Fix radius;
    public Fix Speed;
    public Fix airAccel;
    public Fix gravity_accel;
    public Fix gravity_maxFallSpeed;
    public Fix jumpStrength;
    public Fix jumpNormalScaleFactor;
    public Fix jumpExtraXStrength;
    public Fix extraJumpTeleportMultiplier;

    private Vec2 _velocity;
    private StickyRoundedRectangle _ground;

    public bool IsGrounded() => _ground != null;

    public StickyRoundedRectangle getAttachedGround() => _ground;

    // One simulation tick of movement under the player's input.
    internal void Step(Player.InputProfile input)
    {
        FixTransform body = GetComponent<FixTransform>();
        Vec2 stick = Player.InputProfile.VectorFromJoyStickAngleByte(input.joystickAngle);
        Fix dt = GameTime.FixedTimeStep;
        if(_ground != null && DetPhysics.Get().TryShapeOf(_ground, out RoundedRect shape))
        {
            Vec2 normal = shape.NormalAt(body.position);
            if(input.jump)
            {
                Fix strength = (normal.y + Fix.One) / jumpNormalScaleFactor;
                strength = strength > Fix.One ? Fix.One : strength < Fix.Zero ? Fix.Zero : strength;
                _velocity = Vec2.up * strength * jumpStrength + new Vec2(normal.x, Fix.Zero) * jumpExtraXStrength * jumpStrength;
                body.position = body.position + _velocity * extraJumpTeleportMultiplier;
                _ground = null;
                return;
            }
            // While an ability button is held, the stick aims it instead of walking.
            if(input.firstAbility || input.secondAbility || input.thirdAbility) return;
            Vec2 tangent = new Vec2(normal.y, -normal.x);
            body.position = shape.RestingPoint(body.position + tangent * (Vec2.Dot(stick, tangent) * Speed * dt), radius);
            return;
        }
        _ground = null;
        Fix gravity = gravity_accel * (Constants.isSpaceLevel ? (Fix)0.5f : Fix.One);
        _velocity.x += stick.x * airAccel;
        _velocity.x -= airAccel / (Speed + airAccel) * _velocity.x;
        _velocity.y -= gravity;
        _velocity.y -= gravity / gravity_maxFallSpeed * _velocity.y;
        body.position = body.position + _velocity * dt;
        _ground = DetPhysics.Get().Touching(body.position, radius, out RoundedRect landed);
        if(_ground != null)
        {
            // Landing sets the body on the surface it touched.
            body.position = landed.RestingPoint(body.position, radius);
            _velocity = Vec2.zero;
        }
    }
}
