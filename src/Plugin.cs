/*
 * Entry point that BepInEx loads. Awake stores the logger for other classes, applies the
 * assembly's Harmony patches, hooks both bot buttons to scene loads and logs the banner.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BoplBotl
{
    [BepInPlugin(Constants.ModId, Constants.ModName, Constants.ModVersion)]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            new Harmony(Constants.ModId).PatchAll();
            SceneManager.sceneLoaded += BotButton.OnSceneLoaded;
            SceneManager.sceneLoaded += OnlineBotButton.OnSceneLoaded;
            Logger.LogInfo("\n" + Constants.Banner);
        }
    }
}
