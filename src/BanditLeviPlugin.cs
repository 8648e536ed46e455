/*
 * Adds an extra skin to the Bandit2Body character as a BepInEx plugin, using an icon, mesh and
 * material from an asset bundle embedded in the assembly. Start loads the bundle, gives the
 * bundled material the game's HGStandard shader from Addressables, hooks Language.LoadStrings to
 * register the skin's display name, and puts off building the skin until the body catalog is
 * available. The skin is built as a new SkinDef while SkinDef.Awake is hooked to a no-op. It is
 * then appended to the model's skin controller and to the catalog's skin table. Each field
 * assignment is wrapped so that a failure is logged with a label naming that field.
 */
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace BanditLevi
{
    [BepInPlugin("com.DalvoTo.BanditLevi", "BanditLevi", "1.0.0")]
    public class BanditLeviPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Holds references to every material whose shader was replaced; entries are only ever
        /// added, never read or removed here.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        private static AssetBundle assetBundle;

        /// <summary>
        /// Carries the label of the skin field whose assignment failed as its Message, with the
        /// original exception kept as InnerException.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        internal static BanditLeviPlugin Instance { get; private set; }
        /// <summary>
        /// Yields null until Start has assigned Instance.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;
        private void Start()
        {
            // Set first so that InstanceLogger works in any callback that runs later.
            Instance = this;

            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BanditLevi.dalvotobanditlevi"))
            {
                // The bundle stays loaded in a static field, because skin creation and shader
                // replacement both read assets from it after this stream is disposed.
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            HookEndpointManager.Add(typeof(RoR2.Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);

            ReplaceShaders();
        }

        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Resources/Levi Mat.mat");
        }

        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the shader has loaded, so every material below
            // receives a ready shader.
            var defaultStandardShader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (var materialPath in materialPaths)
            {
                var material = assetBundle.LoadAsset<Material>(materialPath);

                material.shader = defaultStandardShader;

                materialsWithRoRShader.Add(material);
            }
        }
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original loader runs first, so the token set afterwards is not overwritten by
            // the strings it loads.
            orig(self);
            self.SetStringByToken("DALVOTO_SKIN_LEVI_MOD_DEF_NAME", "Levi");
        }
        /// <summary>
        /// Never calls orig, so while this hook is installed the SkinDef Awake method does not run
        /// at all.
        /// </summary>
        private static void Nothing(Action<RoR2.SkinDef> orig, RoR2.SkinDef self)
        {

        }
        private static void BodyCatalogInit()
        {
            MethodInfo info = typeof(RoR2.SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            // Installed only around skin creation, so only SkinDefs created before the Remove call
            // below skip Awake.
            HookEndpointManager.Add(info, (Action<Action<RoR2.SkinDef>, RoR2.SkinDef>)Nothing);

            AddBandit2BodyLeviModDefSkin();

            HookEndpointManager.Remove(info, (Action<Action<RoR2.SkinDef>, RoR2.SkinDef>)Nothing);
        }
        private static void AddBandit2BodyLeviModDefSkin()
        {
            string targetBody = "Bandit2Body";
            string skinName = "Levi Mod Def";

            try
            {
                #region Prefab
                GameObject prefab = BodyCatalog.FindBodyPrefab(targetBody);

                if (!prefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{targetBody}\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();

                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBody}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                // modelTransform is dereferenced without a check, so a missing model transform
                // throws into the general catch instead of logging a warning.
                GameObject model = modelLocator.modelTransform.gameObject;

                ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBody}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
                #endregion

                #region Skin add
                var skin = ScriptableObject.CreateInstance<RoR2.SkinDef>();

                // Through TryCatchThrow, an exception in this lambda reaches the FieldException
                // catch below tagged "Icon". The plain assignments that follow are not wrapped, so
                // their failures fall into the general catch.
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\BanditLevi\\Icons\\Levi Mod DefIcon.png"));
                skin.name = skinName;
                skin.nameToken = "DALVOTO_SKIN_LEVI_MOD_DEF_NAME";
                skin.rootObject = model;
                // The controller's first existing skin becomes the only base skin, so the
                // controller must already hold at least one skin.
                TryCatchThrow("Base Skins", () => skin.baseSkins = new RoR2.SkinDef[]
                {
            skinController.skins[0]
                });
                // FirstOrDefault gives null when no unlockable has that cached name, and the skin
                // then has no unlockable.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Levi"));

                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<RoR2.SkinDef.GameObjectActivation>());

                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
                {
            new CharacterModel.RendererInfo
            {
                // This is the same bundled material whose shader ReplaceShaders swapped.
                defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Levi Mat.mat"),
                defaultShadowCastingMode = ShadowCastingMode.Off,
                ignoreOverlays = false,
                renderer = renderers[2]
            }
                });

                // Uses renderer indices 0, 1, 2, 3 and 6, so the model needs at least seven
                // renderers, inactive ones included. A shorter array makes the indexing throw, and
                // the failure is reported as "Mesh Replacements".
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new RoR2.SkinDef.MeshReplacement[]
                {
            new RoR2.SkinDef.MeshReplacement
            {
                mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\BanditLevi\\Meshes\\Levi Mesh.mesh"),
                renderer = renderers[2]
            },
            new RoR2.SkinDef.MeshReplacement
            {
                mesh = null,
                renderer = renderers[0]
            },
                new RoR2.SkinDef.MeshReplacement
            {
                mesh = null,
                renderer = renderers[1]
            },
                new RoR2.SkinDef.MeshReplacement
            {
                mesh = null,
                renderer = renderers[3]
            },
                new RoR2.SkinDef.MeshReplacement
            {
                mesh = null,
                renderer = renderers[6]
            },
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<RoR2.SkinDef.MinionSkinReplacement>());

                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<RoR2.SkinDef.ProjectileGhostReplacement>());
                #endregion

                // Grows the array by one and stores the skin in the new last slot. For example,
                // three skins become four, and the new skin sits at index 3.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;

                // The catalog entry for this body is pointed at the enlarged array, so catalog
                // lookups see the new skin as well.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(prefab)] = skinController.skins;
            }
            catch (FieldException fieldException)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBody}\"");
                InstanceLogger.LogWarning($"Field causing issue: {fieldException.Message}");
                InstanceLogger.LogError(fieldException.InnerException);
            }
            catch (Exception exception)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{targetBody}\"");
                InstanceLogger.LogError(exception);
            }
        }
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                // A null action is skipped silently rather than treated as a failure.
                action?.Invoke();
            }
            catch (Exception exception)
            {
                // Wraps every exception, whatever its type, so the caller can report which field
                // failed before logging the inner error.
                throw new FieldException(message, exception);
            }
        }
    }
}
