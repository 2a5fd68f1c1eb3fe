using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SurvivalNeeds
{
    /// <summary>
    /// The entry point that BepInEx loads: binds the settings, applies the patches and starts the
    /// controller.
    /// </summary>
    [BepInPlugin(Guid, "Survival Needs", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "SurvivalNeeds";

        private static Plugin _instance;

        private void Awake()
        {
            _instance = this;
            Cfg.Bind(Config);
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

            // The controller gets an object of its own that lives for the whole game, so its
            // Update also runs while no player exists.
            GameObject go = new GameObject("SurvivalNeedsController");
            DontDestroyOnLoad(go);
            go.AddComponent<NeedsController>();
        }

        public static void Warn(string message)
        {
            if (_instance != null) _instance.Logger.LogWarning(message);
        }
    }
}
