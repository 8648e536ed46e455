// The host's part, BepInEx's and the game's: loads the plug-in, the bodies and the strings, then prints the skins.
using BanditLevi;
using RoR2;
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // With no arguments, two bodies are built, each with seven renderer parts; SetBodyPrefabs
        // then marks BodyCatalog.availability, which runs every callback registered on it by then.
        var bodies = (args.Length > 0 ? args : new[] { "CommandoBody", "Bandit2Body" }).Select(name => MakeBody(name, 7)).ToArray();
        new GameObject("BepInEx").AddComponent<BanditLeviPlugin>();
        BodyCatalog.SetBodyPrefabs(bodies);
        var language = new Language();
        // LoadStrings runs the hooks kept for it by HookEndpointManager, so strings added by hooks
        // are only readable after this call.
        language.LoadStrings();
        foreach (var body in bodies)
            foreach (var skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)])
            {
                // The "Default" skin from MakeBody has no rendererInfos, so its material, name and
                // shader print as empty.
                var material = skin.rendererInfos?[0].defaultMaterial;
                // A token with no string prints as itself, so the default skin shows "Default".
                Console.WriteLine($"{body.name}: {skin.name} \"{language.GetLocalizedStringByToken(skin.nameToken)}\" {material?.name} {material?.shader.name}");
            }
    }

    /// <summary>
    /// The renderer parts are appended to the model in order, Part 0 to Part renderers-1, which is
    /// the order GetComponentsInChildren returns them.
    /// </summary>
    public static GameObject MakeBody(string name, int renderers)
    {
        var body = new GameObject(name);
        var model = new GameObject(name + " Model");
        model.transform.SetParent(body.transform);
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        var skin = ScriptableObject.CreateInstance<SkinDef>();
        skin.name = skin.nameToken = "Default";
        model.AddComponent<ModelSkinController>().skins = new[] { skin };
        for (var i = 0; i < renderers; i++)
        {
            var part = new GameObject("Part " + i);
            part.transform.SetParent(model.transform);
            part.AddComponent<Renderer>();
        }
        return body;
    }
}
