// Stand-in for the game's abilities: the picker's ability list, ability behaviours (an instant
// ability runs its on-cast event when entered), and the indicators that show a slime's abilities.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.Events;

// The game's behaviours that live on the fixed-point simulation; destroyed ones say so.
public class MonoUpdatable : MonoBehaviour
{
    public bool IsDestroyed => Destroyed;
}

public struct NamedSprite
{
    public string name;
    public Sprite sprite;
    public GameObject associatedGameObject;

    public NamedSprite(string name, Sprite sprite, GameObject associatedGameObject, bool listed)
    {
        this.name = name;
        this.sprite = sprite;
        this.associatedGameObject = associatedGameObject;
    }
}

public class NamedSpriteList
{
    public List<NamedSprite> sprites = new List<NamedSprite>();
}

// The ability picker; its ability list is laid out before it wakes.
public class AbilityGrid : MonoBehaviour
{
    public NamedSpriteList abilityIcons;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }
}

public class AbilityMonoBehaviour : MonoUpdatable
{
}

public class InstantAbility : AbilityMonoBehaviour
{
    public UnityEvent funcOnEnter = new UnityEvent();
    public Fix cooldown;

    public void SetCoolDown(Fix cooldown)
    {
        this.cooldown = cooldown;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnterAbility(PlayerInfo playerInfo)
    {
        funcOnEnter.Invoke();
    }
}

public class AbilityReadyIndicator : MonoBehaviour
{
    public Color color;
    public Sprite sprite;

    public void Init()
    {
    }

    public void SetColor(Color color)
    {
        this.color = color;
    }

    public void SetSprite(Sprite sprite, bool show)
    {
        this.sprite = sprite;
    }
}

public class FollowTransform : MonoBehaviour
{
    public Transform Leader;
}
