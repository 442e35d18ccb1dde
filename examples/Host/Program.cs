// Does the part of the hosts, which can't run here: BepInEx loads the plug-in, the game starts its world,
// Unity runs frames. A player then looks at each station, uses the filter panel and adds ore, and the
// program prints what the game would show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;

/// <summary>
/// Shared host state, plus helpers that build stations and drive the stub frame loop. Start must
/// run first: Look writes to Player, and the plug-in must be loaded before any frame calls its
/// Update. Press and Click only queue input, which takes effect in the frames they then run.
/// </summary>
public static class World
{
    /// <summary>
    /// Only Start sets this. Start returns early while it is set, so the plug-in is never loaded
    /// and its Awake never run a second time.
    /// </summary>
    public static Player Player;
    /// <summary>
    /// Items are cached by prefab name, so every Item("Coal") returns the same ItemDrop. Main
    /// relies on this to leave the template out of its bread count.
    /// </summary>
    private static readonly Dictionary<string, ItemDrop> Items = new();
    /// <summary>
    /// English text for the $ keys that pieces and items carry. Item turns "CopperOre" into
    /// "$item_copperore", which this table maps to "Copper ore".
    /// </summary>
    private static readonly Dictionary<string, string> GameWords = new()
    {
        ["piece_smelter"] = "Smelter", ["piece_blastfurnace"] = "Blast furnace", ["piece_groundtorch"] = "Torch",
        ["piece_fire_fuel"] = "Fuel", ["msg_wontwork"] = "It won't work", ["item_coal"] = "Coal",
        ["item_copperore"] = "Copper ore", ["item_tinore"] = "Tin ore", ["item_ironscrap"] = "Scrap iron",
        ["item_blackmetalscrap"] = "Black metal scrap", ["item_flametalore"] = "Flametal ore",
    };

    /// <summary>BepInEx loads the plug-in, then the game starts: its UI art, camera, language and player.</summary>
    public static void Start()
    {
        if (Player != null) return;
        // The stub's AddComponent runs each plug-in's Awake immediately, so settings are bound and
        // Harmony patches applied before any piece below is built.
        Chainloader.LoadPlugins(Assembly.Load("AutomaticFuel"));
        new GameObject("_GameMain").AddComponent<Game>();
        new GameObject("Main Camera").AddComponent<GameCamera>();
        SetupLanguage();
        Player = new GameObject("Player").AddComponent<Player>();
        // Main later asks this controller whether the player takes input while the panel is open.
        Player.gameObject.AddComponent<PlayerController>();
    }

    /// <summary>The game sets up English, with its own words.</summary>
    public static void SetupLanguage()
    {
        Localization.Initialize();
        foreach (KeyValuePair<string, string> word in GameWords)
            Localization.instance.AddWord(word.Key, word.Value);
    }

    public static ItemDrop Item(string prefab)
    {
        // The first request for a prefab builds the item. The GameObject is named after the
        // prefab, which is the name smelter conversions are matched on, and the shared name
        // becomes "$item_" plus the lower-cased prefab.
        if (!Items.TryGetValue(prefab, out ItemDrop item))
        {
            Items[prefab] = item = new GameObject(prefab).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = "$item_" + prefab.ToLowerInvariant();
        }
        return item;
    }

    private static T Piece<T>(string prefab) where T : Component
    {
        // The "(Clone)" suffix copies the name an instantiated prefab gets.
        GameObject piece = new(prefab + "(Clone)");
        // ZNetView is added before T because the stub's AddComponent runs T's Awake at once, and
        // that Awake can then find the ZNetView.
        piece.AddComponent<ZNetView>();
        return piece.AddComponent<T>();
    }

    private static GameObject Child(Component parent, string name)
    {
        GameObject child = new(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    public static Smelter Smelter(string prefab, params string[] inputs)
    {
        // m_name, the fuel item and the conversions are set after AddComponent, so the smelter's
        // Awake has already run without them.
        Smelter smelter = Piece<Smelter>(prefab);
        smelter.m_name = "$piece_" + prefab;
        smelter.m_fuelItem = Item("Coal");
        // Duplicates are kept. Main passes CopperOre twice, giving two conversions that share one
        // cached ItemDrop, and the lookup in TastyUtils takes the first.
        foreach (string input in inputs)
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = Item(input) });
        return smelter;
    }

    /// <summary>An oven (piece_oven) or another fuelled cooking station, with two slots, fire, fuel and smoke.</summary>
    public static CookingStation Oven(string prefab)
    {
        CookingStation oven = Piece<CookingStation>(prefab);
        oven.m_useFuel = true;
        oven.m_conversion.Add(new CookingStation.ItemConversion { m_from = Item("BreadDough"), m_to = Item("Bread"), m_cookTime = 3f });
        // Two slot transforms are parented under the oven; objects made by Child count as active
        // only while the oven's object is.
        oven.m_slots = new[] { Child(oven, "slot0").transform, Child(oven, "slot1").transform };
        oven.m_haveFireObject = Child(oven, "fire");
        oven.m_haveFuelObject = Child(oven, "fuel");
        // The fire and fuel markers start hidden, so Main's printout shows whether anything
        // switched them on.
        oven.m_haveFireObject.SetActive(false);
        oven.m_haveFuelObject.SetActive(false);
        // Main finds this child again by its name through Utils.FindChild.
        Child(oven, "SmokeSpawner").AddComponent<SmokeSpawner>();
        return oven;
    }

    public static Fireplace Torch()
    {
        Fireplace torch = Piece<Fireplace>("piece_groundtorch");
        torch.m_name = "$piece_groundtorch";
        return torch;
    }

    /// <summary>
    /// Needs Start to have run, because Player is null before it.
    /// </summary>
    public static void Look(Component target) => Player.m_hovering = target == null ? null : target.gameObject;

    public static void Frames(int count = 1)
    {
        // Each frame runs Update on every live behaviour, then one OnGUI pass, and then clears
        // pressed keys and the wheel.
        for (int i = 0; i < count; i++) PlayerLoop.RunFrame();
    }

    public static void Press(KeyCode key)
    {
        // A pressed key counts as down for exactly the next frame, because EndFrame clears it, so
        // the plug-in's Update sees one key-down per Press.
        Input.Press(key);
        Frames();
    }

    /// <summary>Clicks a control of the panel, then runs one more frame so that GUI.Drawn shows the outcome.</summary>
    public static void Click(string text)
    {
        // A click that no control matches in the first pass is dropped by EndPass, so the control
        // must be drawn in that pass.
        GUI.Click(text);
        Frames(2);
    }
}

public static class Program
{
    private static void Step(string what) => Console.WriteLine("\n== " + what);
    /// <summary>
    /// Each line is indented and any embedded newline becomes " | ", so a multi-line hover text
    /// prints on one line.
    /// </summary>
    private static void Show(params string[] lines) => Console.WriteLine(string.Join("\n", lines.Select(l => "  " + l.Replace("\n", " | "))));

    public static void Main()
    {
        Step("BepInEx loads the plug-in and the game starts its world");
        World.Start();
        // CopperOre is listed twice to give the smelter a duplicate conversion.
        Smelter smelter = World.Smelter("smelter", "CopperOre", "TinOre", "IronScrap", "CopperOre");
        Smelter furnace = World.Smelter("blastfurnace", "BlackMetalScrap", "FlametalOre");
        // Both cooking stations are built the same way; only the prefab name differs.
        CookingStation oven = World.Oven("piece_oven"), foundry = World.Oven("piece_FrostFoundry");
        Fireplace torch = World.Torch();
        Show($"fuel on start: oven {oven.GetFuel()}/{oven.m_maxFuel}, FrostFoundry {foundry.GetFuel()}/{foundry.m_maxFuel}");
        // The FrostFoundry is filled to its maximum fuel and given dough by hand before any frame
        // runs.
        foundry.SetFuel(foundry.m_maxFuel);
        foundry.RPC_AddItem(0, "BreadDough");

        Step("the player fills the smelter with four ores and bakes two breads; a frame passes");
        foreach (string ore in new[] { "CopperOre", "TinOre", "CopperOre", "IronScrap" })
            smelter.OnAddOre(World.Item(ore));
        oven.RPC_AddItem(0, "BreadDough");
        oven.RPC_AddItem(0, "BreadDough");
        World.Frames();
        Show($"oven: fuel {oven.GetFuel()}/{oven.m_maxFuel}, fire shown {oven.m_haveFireObject.activeSelf}, fuel shown {oven.m_haveFuelObject.activeSelf}, " +
            $"smoke {Utils.FindChild(oven.transform, "SmokeSpawner").GetComponent<SmokeSpawner>().enabled}",
            $"oven slots: [{string.Join("], [", oven.m_slotVisuals.Values)}]");

        Step("three more frames");
        World.Frames(3);
        Show($"smelter: ore left {smelter.GetQueueSize()}, smelted {smelter.GetOutputAmount()}, fuel {smelter.GetFuel()}/{smelter.m_maxFuel}",
            $"FrostFoundry, fuelled by the player: fuel {foundry.GetFuel()}/{foundry.m_maxFuel}",
            $"oven: fuel {oven.GetFuel()}/{oven.m_maxFuel}, slots [{string.Join("], [", oven.m_slotVisuals.Values)}], " +
            $"bread on the ground: {Resources.FindObjectsOfTypeAll<ItemDrop>().Count(i => i.name == "Bread" && i != World.Item("Bread"))}");

        Step("the player hovers over the smelter's switches and the torch");
        Show(smelter.OnHoverAddOre(), smelter.OnHoverAddFuel(), torch.GetHoverText());

        Step("F7 while looking at nothing");
        // The hover is cleared before F7, so the key is tested with no target.
        World.Look(null);
        World.Press(KeyCode.F7);

        Step("F7 while looking at the smelter opens its filter panel");
        foreach (string ore in new[] { "CopperOre", "TinOre" })
            smelter.OnAddOre(World.Item(ore));
        World.Look(smelter);
        // The mouse goes to the screen centre before the panel opens: 960 by 540 on the stub's
        // 1920 by 1080 screen.
        Event.current.mousePosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
        World.Press(KeyCode.F7);
        Show(GUI.Drawn.ToArray());
        Show($"player takes input: {World.Player.GetComponent<PlayerController>().TakeInput()}, cursor free: {Cursor.visible}");
        // The wheel delta lasts only one frame, because EndFrame resets it to zero.
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        World.Frames();
        Show($"wheel over the panel: camera distance {GameCamera.instance.m_distance}");
        // With the mouse moved to the corner, a frame runs before the wheel turns, so the wheel is
        // read in a frame after the move.
        Event.current.mousePosition = Vector2.zero;
        World.Frames();
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        World.Frames();
        Show($"wheel beside the panel: camera distance {GameCamera.instance.m_distance}");

        Step("untick Tin ore and Apply; then the player adds tin and copper");
        // Clicks match a control's text with tags removed and trimmed. The [x] or [ ] marker
        // exists only in GUI.Drawn, so the plain label is used here.
        World.Click("Tin ore");
        World.Click("Apply");
        Show($"panel open: {GUI.Drawn.Count > 0}, player takes input: {World.Player.GetComponent<PlayerController>().TakeInput()}, cursor free: {Cursor.visible}",
            $"tin ore taken: {smelter.OnAddOre(World.Item("TinOre"))}", $"copper ore taken: {smelter.OnAddOre(World.Item("CopperOre"))}");

        Step("the panel's switch turns the smelter's automatic fuel off; three ores are smelted");
        // F7 opens the panel, the click flips the switch and F7 again closes it; each Press runs
        // one frame.
        World.Press(KeyCode.F7);
        World.Click("Automatic fuel");
        Show(GUI.Drawn.ToArray());
        World.Press(KeyCode.F7);
        for (int i = 0; i < 3; i++)
            smelter.OnAddOre(World.Item("CopperOre"));
        World.Frames(3);
        Show(smelter.OnHoverAddOre(), smelter.OnHoverAddFuel());

        Step("the panel's switch turns it on again; a frame passes");
        World.Press(KeyCode.F7);
        World.Click("Automatic fuel");
        World.Press(KeyCode.F7);
        Show(smelter.OnHoverAddFuel());

        Step("the blast furnace's panel, seeded with its own metals, then Close");
        // The same F7 path, this time on the blast furnace, whose conversions are BlackMetalScrap
        // and FlametalOre.
        World.Look(furnace);
        World.Press(KeyCode.F7);
        Show(GUI.Drawn.ToArray());
        World.Click("Close");
        Show($"panel open: {GUI.Drawn.Count > 0}");
    }
}
