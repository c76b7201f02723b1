/*
 * Holds one public list per spell type, each empty at start. The class has no methods, so any
 * adding, removing or reading of these lists happens outside it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpellTracker : MonoBehaviour
{
    public List<FlourishSpell> flourishSpells = new List<FlourishSpell>();
    public List<ChillSpell> chillSpells = new List<ChillSpell>();
    public List<BlazeSpell> blazeSpells = new List<BlazeSpell>();
    public List<BloomSpell> bloomSpells = new List<BloomSpell>();
    public List<AvalancheSpell> avalancheSpells = new List<AvalancheSpell>();
    public List<SmokeScreenSpell> smokeScreenSpells = new List<SmokeScreenSpell>();
    public List<EntangleSpell> entangleSpells = new List<EntangleSpell>();
    public List<FreezingRainSpell> freezingRainSpells = new List<FreezingRainSpell>();
    public List<FireballSpell> fireballSpells = new List<FireballSpell>();
    public List<SproutSpell> sproutSpells = new List<SproutSpell>();
    public List<BlizzardSpell> blizzardSpells = new List<BlizzardSpell>();
    public List<WildfireSpell> wildfireSpells = new List<WildfireSpell>();
    public List<TornadoSpell> tornadoSpells = new List<TornadoSpell>();
    public List<SandstormSpell> sandstormSpells = new List<SandstormSpell>();
    public List<QuicksandSpell> quicksandSpells = new List<QuicksandSpell>();
}
