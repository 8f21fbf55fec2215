// Stand-in for the online lobby service: a lobby's metadata is kept as the service keeps it, one
// table per lobby shared by every member. Only the lobby's owner can set it; anyone reads it, and a
// missing key reads as empty. Which user this process is, and who owns a lobby, are this
// stand-in's settings.
using System.Collections.Generic;

namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;
        public bool IsValid => Value != 0;
        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
    }

    public static class SteamClient
    {
        // The user this process is signed in as.
        public static SteamId SteamId;
    }

    public struct Lobby
    {
        private static readonly Dictionary<ulong, Dictionary<string, string>> Metadata = new Dictionary<ulong, Dictionary<string, string>>();

        public Lobby(SteamId id, SteamId owner)
        {
            Id = id;
            Owner = owner;
        }

        public SteamId Id { get; }
        public SteamId Owner { get; }

        public string GetData(string key)
        {
            return Metadata.TryGetValue(Id.Value, out var data) && data.TryGetValue(key, out string value) ? value : "";
        }

        public bool SetData(string key, string value)
        {
            if(!Id.IsValid || Owner.Value != SteamClient.SteamId.Value) return false;
            if(!Metadata.TryGetValue(Id.Value, out var data)) Metadata[Id.Value] = data = new Dictionary<string, string>();
            data[key] = value;
            return true;
        }
    }
}
