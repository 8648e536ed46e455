/*
 * The tests drive the plug-in the way the game would, through Load, which captures console output,
 * resets the catalog's availability, adds the plug-in and only then registers the bodies,
 * returning everything logged. The first test checks that Bandit2Body gains a second skin built on
 * its default one, with one renderer info on the third renderer part and five mesh replacements.
 * The second checks that the skin's name token reads "Levi" once strings are loaded. The third
 * checks each warning for a missing body, a missing component or too few renderers.
 */
using BanditLevi;
using RoR2;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BanditLeviPluginTests
{
    private static string Load(params GameObject[] bodies)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // availability is static, so without this reset callbacks from an earlier test would run
        // again and the flag would already be set.
        BodyCatalog.availability = default;
        new GameObject("BepInEx").AddComponent<BanditLeviPlugin>();
        BodyCatalog.SetBodyPrefabs(bodies);
        return output.ToString();
    }

    [Fact]
    public void AddsTheSkinToBandit2Body()
    {
        var body = Program.MakeBody("Bandit2Body", 7);
        Load(Program.MakeBody("CommandoBody", 7), body);
        var model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
        var skins = model.GetComponent<ModelSkinController>().skins;
        var renderers = model.GetComponentsInChildren<Renderer>(true);
        var skin = skins[1];
        Assert.Equal("Levi Mod Def", skin.name);
        Assert.Equal(new[] { skins[0] }, skin.baseSkins);
        var info = Assert.Single(skin.rendererInfos);
        Assert.Same(renderers[2], info.renderer);
        Assert.Equal("Levi Mat", info.defaultMaterial.name);
        Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", info.defaultMaterial.shader.name);
        // Each pair gives the replacement's renderer position and whether it has a mesh: only
        // renderer 2 gets one, while renderers 0, 1, 3 and 6 get none.
        Assert.Equal(new[] { (2, true), (0, false), (1, false), (3, false), (6, false) },
            skin.meshReplacements.Select(replacement => (Array.IndexOf(renderers, replacement.renderer), replacement.mesh != null)));
        Assert.Same(skins, BodyCatalog.skins[1]);
    }

    [Fact]
    public void ShowsTheSkinAsLevi()
    {
        Load();
        var language = new Language();
        language.LoadStrings();
        Assert.Equal("Levi", language.GetLocalizedStringByToken("DALVOTO_SKIN_LEVI_MOD_DEF_NAME"));
    }

    [Fact]
    public void WarnsWhenTheBodyOrItsPartsAreMissing()
    {
        Assert.Contains("because \"Bandit2Body\" doesn't exist", Load(Program.MakeBody("CommandoBody", 7)));
        Assert.Contains("doesn't have \"ModelLocator\" component", Load(new GameObject("Bandit2Body")));
        var body = new GameObject("Bandit2Body");
        body.AddComponent<ModelLocator>().modelTransform = new GameObject("Model").transform;
        Assert.Contains("doesn't have \"ModelSkinController\" component", Load(body));
        Assert.Contains("Field causing issue: Renderer Infos", Load(Program.MakeBody("Bandit2Body", 2)));
        // With only two renderers, Bandit2Body keeps just its default skin.
        Assert.Single(BodyCatalog.skins[0]);
    }
}
