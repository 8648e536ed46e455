// Stand-in for Risk of Rain 2's own assembly: only what the plug-in and the start use.
using MonoMod.RuntimeDetour.HookGen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public struct ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }

        public void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs;

        public static ResourceAvailability availability;

        public static SkinDef[][] skins;

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);

        // As the game does when it loads.
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(prefab => prefab.GetComponent<ModelLocator>()?.modelTransform?.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
            availability.MakeAvailable();
        }
    }

    public class Language
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void LoadStrings() => HookEndpointManager.Call(MethodBase.GetCurrentMethod(), this, language => { });

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        /// <summary>
        /// Falls back straight to the token, while the game first tries the English strings.
        /// </summary>
        public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var localizedString) ? localizedString : token;
    }

    public class SkinDef : ScriptableObject
    {
        /// <summary>
        /// These three are empty here, unlike the game's, which carry fields such as the object to
        /// activate or the minion and projectile prefabs.
        /// </summary>
        public struct GameObjectActivation { }
        public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        public struct MinionSkinReplacement { }
        public struct ProjectileGhostReplacement { }

        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        private void Awake() => HookEndpointManager.Call(MethodBase.GetCurrentMethod(), this, skin => { });
    }

    public class CharacterModel
    {
        public struct RendererInfo { public Renderer renderer; public Material defaultMaterial; public ShadowCastingMode defaultShadowCastingMode; public bool ignoreOverlays; }
    }

    public class ModelLocator : MonoBehaviour { public Transform modelTransform; }

    public class ModelSkinController : MonoBehaviour { public SkinDef[] skins; }

    public class UnlockableDef : ScriptableObject { public string cachedName; }
}

namespace RoR2.ContentManagement
{
    /// <summary>
    /// The array is fixed and empty here, while the game fills it from its loaded content packs, so
    /// no lookup by name finds an unlockable.
    /// </summary>
    public static class ContentManager
    {
        // The game holds no unlockable named "Levi".
        public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
    }
}
