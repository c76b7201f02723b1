// The host's part (not the game's code): the prefabs that the Unity editor would hold, outside the scenes:
// the Resources "PhotonPlayer", the unit, sentry and commander prefabs of each commander, their projectiles,
// and one prefab per spell kind (what PhotonPlayerSpells.allSpells lists and finds by name).
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public static class HostPrefabs
{
    public static GameObject PhotonPlayer;
    public static GameObject[] Projectiles;
    public static GameObject[] SpellPrefabs;

    static readonly string[] buffIcons = { "cheatDeathIcon", "leafedIcon", "poisonIcon", "shatterIcon", "smolderIcon", "sparkedIcon", "stunIcon", "thornsIcon" };

    // A child of a prefab part (outside the scene)
    static GameObject Child(GameObject parent, string name)
    {
        return Engine.NewPrefab(name, parent);
    }

    static SpriteRenderer Sprite(GameObject parent, string name, Sprite sprite = null)
    {
        GameObject go = Child(parent, name);
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprite ?? HostAssets.NewSprite(name);
        return sr;
    }

    public static void Build()
    {
        Commander[] commanders = HostAssets.Commanders;

        Projectiles = new GameObject[3];
        for (int c = 0; c < 3; c++)
        {
            Projectiles[c] = Projectile(HostAssets.CommanderNames[c] + " Projectile", HostAssets.UnitTags[c]);
        }

        for (int c = 0; c < 3; c++)
        {
            Commander commander = commanders[c];
            string tag = HostAssets.UnitTags[c];
            foreach (Unit unit in commander.commanderUnits)
            {
                unit.unitPrefab = UnitPrefab(unit.name, tag, unit.artwork, unit.unitNumber == HostAssets.RangedUnit ? Projectiles[c] : null, false);
            }
            commander.commanderSentry.unitPrefab = UnitPrefab(commander.commanderSentry.name, tag, commander.commanderSentry.artwork, Projectiles[c], true);
            commander.commanderPrefab = UnitPrefab(commander.name, tag, HostAssets.NewSprite(commander.name), Projectiles[c], false);
        }

        // One prefab per spell kind; every Spell asset of that kind points at it
        List<GameObject> spells = new List<GameObject>();
        Dictionary<string, GameObject> byKind = new Dictionary<string, GameObject>();
        foreach (KeyValuePair<string, Spell> kind in HostAssets.SpellKinds)
        {
            GameObject prefab = SpellPrefab(kind.Key, kind.Value);
            byKind.Add(kind.Key, prefab);
            spells.Add(prefab);
        }
        foreach (Commander commander in commanders)
        {
            foreach (Spell spell in commander.commanderSpells)
            {
                string kind = HostAssets.KindOf(spell);
                if (kind != null)
                {
                    spell.spellPrefab = byKind[kind];
                }
            }
        }
        SpellPrefabs = spells.ToArray();

        PhotonPlayer = PhotonPlayerPrefab();
        Engine.RegisterResource("PhotonPlayer", PhotonPlayer);
    }

    // Root (rotated to its angle z) -> "Unit" (tagged, UnitManager, UnitStats, Animator; local y is the radius)
    //   -> "Sprite" (first child: its SpriteRenderer is flipped for sentries), "HealthBar", "Buffs"
    static GameObject UnitPrefab(string name, string tag, Sprite art, GameObject projectile, bool sentry)
    {
        GameObject root = Engine.NewPrefab(name);
        GameObject unit = Child(root, "Unit");
        unit.tag = tag;

        SpriteRenderer sr = Sprite(unit, "Sprite", art);
        Animator anim = unit.AddComponent<Animator>();

        GameObject healthBarObject = Child(unit, "HealthBar");
        healthBarObject.transform.localPosition = new Vector3(0, 1.2f, 0);
        HealthBar healthBar = healthBarObject.AddComponent<HealthBar>();
        SpriteRenderer background = Sprite(healthBarObject, "Background");
        SpriteRenderer fill = Sprite(healthBarObject, "Fill");
        fill.color = Color.green;
        Engine.SetField(healthBar, "fill", fill.transform);
        Engine.SetField(healthBar, "fillSr", fill);
        Engine.SetField(healthBar, "backgroundSr", background);
        healthBarObject.SetActive(false);  // hidden until the unit is hurt

        GameObject buffs = Child(unit, "Buffs");
        buffs.transform.localPosition = new Vector3(0, 1.5f, 0);
        BuffDisplay buffDisplay = buffs.AddComponent<BuffDisplay>();
        foreach (string icon in buffIcons)
        {
            SpriteRenderer iconSr = Sprite(buffs, icon);
            iconSr.enabled = false;
            Engine.SetField(buffDisplay, icon, iconSr);
        }

        AnimationClip deathClip = new AnimationClip();
        deathClip.name = name + " Death";
        deathClip.length = 0.5f;

        UnitStats stats = unit.AddComponent<UnitStats>();
        Engine.SetField(stats, "buffDisplay", buffDisplay);
        Engine.SetField(stats, "healthBar", healthBarObject);
        Engine.SetField(stats, "anim", anim);
        Engine.SetField(stats, "deathClip", deathClip);
        stats.projectile = projectile;
        stats.shootsProjectile = projectile != null;
        stats.isSentry = sentry;

        UnitManager manager = unit.AddComponent<UnitManager>();
        Engine.SetField(manager, "sr", sr);
        Engine.SetField(manager, "anim", anim);
        Engine.SetField(manager, "projectileY", 0.4);
        Engine.SetField(manager, "projectileZ", 0.5);

        return root;
    }

    // Root (rotated to its angle z) -> "Projectile" (tagged with its colour, Projectile, SpriteRenderer; local y is the radius)
    static GameObject Projectile(string name, string tag)
    {
        GameObject root = Engine.NewPrefab(name);
        GameObject projectile = Child(root, "Projectile");
        projectile.tag = tag;
        projectile.AddComponent<SpriteRenderer>().sprite = HostAssets.NewSprite(name);
        projectile.AddComponent<Projectile>();
        return root;
    }

    // Root named as the kind (rotated to the section by PhotonPlayerSpells) -> "Effect" (the XxxSpell component, AudioSource, SpriteRenderer)
    static GameObject SpellPrefab(string kind, Spell spell)
    {
        GameObject root = Engine.NewPrefab(kind);
        GameObject effect = Child(root, "Effect");
        effect.transform.localPosition = new Vector3(0, HostAssets.CommanderPosition, 0);
        effect.AddComponent<SpriteRenderer>().sprite = spell.artwork;
        AudioSource audio = effect.AddComponent<AudioSource>();
        audio.clip = HostAssets.NewClip(kind);
        audio.loop = true;

        Type type = typeof(FlourishSpell).Assembly.GetType(kind + "Spell");
        Component component = effect.AddComponent(type);
        Engine.SetField(component, "spell", spell);
        if (component is FreezingRainSpell)
        {
            Engine.SetField(component, "rain", Sprite(effect, "Rain").gameObject);
        }
        return root;
    }

    static GameObject PhotonPlayerPrefab()
    {
        GameObject root = Engine.NewPrefab("PhotonPlayer");
        root.AddComponent<PhotonView>();
        PhotonPlayerManager manager = root.AddComponent<PhotonPlayerManager>();
        manager.commander = HostAssets.Commanders;
        // Unity's serializer leaves the wave arrays empty, never null
        manager.GreenRight = new Unit[0];
        manager.GreenLeft = new Unit[0];
        manager.BlueRight = new Unit[0];
        manager.BlueLeft = new Unit[0];
        manager.RedRight = new Unit[0];
        manager.RedLeft = new Unit[0];
        PhotonPlayerSpells spells = root.AddComponent<PhotonPlayerSpells>();
        Engine.SetField(spells, "allSpells", SpellPrefabs);
        PhotonPlayerEra era = root.AddComponent<PhotonPlayerEra>();
        Engine.SetField(era, "commander", HostAssets.Commanders);
        root.AddComponent<SinglePlayerAi>();
        return root;
    }
}
