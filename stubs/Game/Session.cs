// Stand-in for the game's match flow: whether it is in menus, the session handler that spawns the
// players' slimes and ends or leaves a match, the online manager with its lobby, replays, and the
// audio manager, which records what it is asked to play.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameSession
{
    public static bool inMenus;
}

public static class GameLobby
{
    public static bool isPlayingAReplay;
}

// A level's session; the level lays out the player prefab and where the players spawn.
public class GameSessionHandler : MonoBehaviour
{
    private static bool _gameEnded;
    public GameObject playerPrefab;
    public Vec2[] spawnPoints;
    private SlimeController[] slimeControllers;

    public static bool HasGameEnded() => _gameEnded;

    // Gives every player a slime at its spawn point, carrying instances of its abilities.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnPlayers()
    {
        _gameEnded = false;
        List<Player> players = PlayerHandler.Get().PlayerList();
        slimeControllers = new SlimeController[players.Count];
        for(int i = 0; i < players.Count; i++)
        {
            Player player = players[i];
            Vec2 spawn = spawnPoints[i % spawnPoints.Length];
            SlimeController slime = FixTransform.InstantiateFixed<SlimeController>(playerPrefab, spawn);
            slime.playerNumber = player.Id;
            slime.GetPlayerSprite().material = player.Color;
            slime.abilities = new List<AbilityMonoBehaviour>();
            player.CurrentAbilities.Clear();
            foreach(GameObject ability in player.Abilities)
            {
                GameObject instance = FixTransform.InstantiateFixed(ability, Vec2.zero);
                instance.SetActive(false);
                player.CurrentAbilities.Add(instance);
                slime.abilities.Add(instance.GetComponent<AbilityMonoBehaviour>());
            }
            player.Position = spawn;
            slime.ReSpawn(spawn);
            slimeControllers[i] = slime;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ActivateWinnerTriangle()
    {
        _gameEnded = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadNextLevelScene()
    {
        _gameEnded = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadAbilitySelectScene()
    {
        _gameEnded = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InstantlyLoadAbilitySelectScene()
    {
        _gameEnded = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LeaveGame()
    {
        _gameEnded = false;
        GameSession.inMenus = true;
    }
}

// The online manager: the ability list, the lobby this process is in and the other players in it.
public class SteamManager : MonoBehaviour
{
    public static SteamManager instance;
    public NamedSpriteList abilityIcons;
    public Lobby currentLobby;
    public List<SteamId> connectedPlayers = new List<SteamId>();

    public static bool LocalPlayerIsLobbyOwner => instance != null && instance.currentLobby.Id.IsValid
        && instance.currentLobby.Owner.Value == SteamClient.SteamId.Value;

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ForceLoadNextLevel()
    {
        SceneManager.LoadScene("Level");
    }
}

public class AudioManager : MonoBehaviour
{
    private static AudioManager _instance;
    public readonly List<string> played = new List<string>();

    public static AudioManager Get() => _instance;

    private void Awake()
    {
        _instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Play(string name, float volume = 1f)
    {
        played.Add(name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Play(string name, float volume, float pitch)
    {
        played.Add(name);
    }
}
