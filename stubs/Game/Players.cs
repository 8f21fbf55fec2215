// Stand-in for the game's players: the player list, each player's team, colour, abilities and the
// input that drives its slime on the next simulation tick, and the settings and colours a match uses.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

public class Player
{
    public int Id;
    public int Team;
    public Material Color;
    public bool UsesKeyboardAndMouse;
    public bool IsLocalPlayer;
    public bool CanUseAbilities;
    public int playersAndClonesStillAlive;
    public List<GameObject> Abilities = new List<GameObject>();
    public List<Sprite> AbilityIcons = new List<Sprite>();
    public List<GameObject> CurrentAbilities = new List<GameObject>();
    public bool IsAlive = true;
    public Vec2 Position;
    public InputProfile Input;

    public Player(int id, int team)
    {
        Id = id;
        Team = team;
    }

    public void ForceSetInputProfile(bool start, bool select, bool jump, bool firstAbility, bool secondAbility, bool thirdAbility,
        byte joystickAngle, bool up, bool down, bool left, bool right)
    {
        Input = new InputProfile
        {
            jump = jump,
            firstAbility = firstAbility,
            secondAbility = secondAbility,
            thirdAbility = thirdAbility,
            joystickAngle = joystickAngle,
        };
    }

    public struct InputProfile
    {
        public bool jump;
        public bool firstAbility;
        public bool secondAbility;
        public bool thirdAbility;
        // 0 is the stick at rest; 1 to 254 are its direction, counter-clockwise from the right.
        public byte joystickAngle;

        public static byte JoyStickAngleByteFromVector(Vec2 stick)
        {
            if(Vec2.SqrMagnitude(stick) == Fix.Zero) return 0;
            double angle = Math.Atan2((double)stick.y, (double)stick.x);
            if(angle < 0) angle += 2 * Math.PI;
            return (byte)(1 + (int)Math.Round(angle / (2 * Math.PI) * 254) % 254);
        }

        public static Vec2 VectorFromJoyStickAngleByte(byte angle)
        {
            if(angle == 0) return Vec2.zero;
            double radians = (angle - 1) / 254d * 2 * Math.PI;
            return new Vec2((Fix)Math.Cos(radians), (Fix)Math.Sin(radians));
        }
    }
}

public class PlayerInfo
{
    public int playerId;
    public SlimeController slimeController;
    public Vec2 position;
}

public class PlayerHandler
{
    private static readonly PlayerHandler Instance = new PlayerHandler();
    private readonly List<Player> _players = new List<Player>();

    public static PlayerHandler Get() => Instance;

    public List<Player> PlayerList() => _players;

    public Player GetPlayer(int id) => _players.Find(p => p.Id == id);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int NumberOfPlayers()
    {
        return _players.Count;
    }
}

public class PlayerColor
{
    public Material playerMaterial;
}

public class PlayerColors
{
    public PlayerColor[] playerColors;
}

public class Settings
{
    // The settings the match was started with.
    public static Settings Current;
    public int NumberOfAbilities;

    public static Settings Get() => Current;
}
