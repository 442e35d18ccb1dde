/*
 * Tests the plug-in against the game world: each test starts the shared world, builds stations
 * through World, drives them with frames, key presses, clicks and RPCs, and checks ZDO values,
 * hover text, drawn panel lines and messages. A setting changed for one test goes through With,
 * which puts the old value back even when an assertion throws. Log captures console output for
 * tests that check what was logged. Because the world is static and shared, a test that patches or
 * nulls game state restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using AutomaticFuel.Patches;
using AutomaticFuel.Patches.Smelters;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The game, the plug-in and its patches are one static world: the tests take turns in it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutomaticFuel.Tests;

public class PluginTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so World.Start runs ahead of every test.
    /// </summary>
    public PluginTests() => World.Start();

    private static string Log(Action action)
    {
        // The old writer is restored in finally, so a throwing action cannot leave later output
        // going into this log.
        TextWriter console = Console.Out;
        StringWriter log = new();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    private static void With<T>(ConfigEntry<T> setting, T value, Action action)
    {
        T old = setting.Value;
        setting.Value = value;
        try { action(); }
        finally { setting.Value = old; }
    }

    /// <summary>
    /// Used as a Harmony prefix: throwing here makes every call of the patched method throw this
    /// IOException.
    /// </summary>
    private static void Fail() => throw new IOException("no language files here");

    [Fact]
    public void Start_LoadsThePluginAndAppliesEveryPatch()
    {
        Assert.Single(Chainloader.Plugins.OfType<AutomaticFuelPlugin>());
        // Counts methods whose patch owners include the plug-in's GUID, so adding or dropping a
        // patch target changes the expected count.
        Assert.Equal(13, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(AutomaticFuelPlugin.ModGUID)));
    }

    [Fact]
    public void Settings_CarryAnOrderThatListsThemAsBound()
    {
        int[] orders = Chainloader.Plugins.OfType<AutomaticFuelPlugin>().Single().Config
            .Select(e => ((ConfigurationManagerAttributes)e.Description.Tags.Single()).Order.Value).ToArray();
        Assert.Equal(7, orders.Length);
        // This holds only for strictly descending orders: for {7,6,5} both sides match, but
        // {7,7,5} loses a 7 to Distinct and differs in length.
        Assert.Equal(orders.OrderByDescending(o => o).Distinct(), orders);
    }

    [Fact]
    public void Localisation_TheLibraryRegistersTheEnglishWhenTheGameSetsUpItsLanguage()
    {
        World.SetupLanguage();
        // The placeholder is left as {state} because Localize only replaces $words.
        Assert.Equal("Automatic fuel: {state}", Localization.instance.Localize("$autofuel_hover_state"));
    }

    [Fact]
    public void Localisation_WhenTheLibraryThrows_TheGuardLogsOnceAndTheFallbackRegistersTheEnglish()
    {
        Harmony harmony = new("tests.failing-library");
        harmony.Patch(AccessTools.Method(typeof(LocalizationManager.Localizer), "LoadLocalization"), prefix: new HarmonyMethod(typeof(PluginTests), nameof(Fail)));
        try
        {
            // The game's localisation only appears after the failure.
            Localization.instance = null;
            string log = Log(World.SetupLanguage);
            // The game's Localize writes an unknown key as [key], which shows that nothing was
            // registered right after the failure.
            Assert.Equal("[autofuel_panel_apply]", Localization.instance.Localize("$autofuel_panel_apply"));
            World.Frames();
            // After one frame the English text is registered even though the library kept
            // throwing.
            Assert.Equal("Apply", Localization.instance.Localize("$autofuel_panel_apply"));
            log += Log(World.SetupLanguage);
            // The two setups both failed, yet exactly one line across both logs carries the
            // message.
            Assert.Single(log.Split('\n'), l => l.Contains("could not load here (IOException)"));
        }
        finally
        {
            // Only this test's Harmony id is unpatched, so the plug-in's own patches stay in
            // place; the language is then set up again so later tests find English words.
            harmony.UnpatchAll(harmony.Id);
            World.SetupLanguage();
        }
    }

    [Fact]
    public void OvenFuel_StartsFullAndStaysFull_WhileAFrostFoundryBurnsItsOwn()
    {
        CookingStation oven = World.Oven("piece_oven"), foundry = World.Oven("piece_FrostFoundry");
        Assert.Equal(oven.m_maxFuel, oven.GetFuel());
        Assert.Equal(0f, foundry.GetFuel());
        foundry.SetFuel(foundry.m_maxFuel);
        oven.RPC_AddItem(0, "BreadDough");
        foundry.RPC_AddItem(0, "BreadDough");
        World.Frames(2);
        Assert.Equal(oven.m_maxFuel, oven.GetFuel());
        // Each frame with dough on a slot burns the foundry's fuel, so two frames take 2 off,
        // while the oven is topped back up to m_maxFuel.
        Assert.Equal(foundry.m_maxFuel - 2, foundry.GetFuel());
    }

    [Fact]
    public void OvenFuel_IsRefilledEachUpdateOnlyWhileThePluginAndIsOnAreOn()
    {
        CookingStation oven = World.Oven("piece_oven");
        void Emptied(bool refilled)
        {
            // Writing the ZDO directly skips SetFuel, and with no item on a slot the cooking tick
            // burns nothing, so only a refill can change this 0.
            oven.m_nview.GetZDO().Set("fuel", 0f);
            World.Frames();
            Assert.Equal(refilled ? oven.m_maxFuel : 0f, oven.GetFuel());
        }
        With(Configs.isOn, false, () => Emptied(false));
        With(AutomaticFuelPlugin._configEnabled, false, () => Emptied(false));
        // Runs last, with both settings restored by With, to show that the refill comes back.
        Emptied(true);
    }

    [Fact]
    public void OvenVisuals_FollowTheFire_AndTheSmokeFollowsFeOven()
    {
        CookingStation oven = World.Oven("piece_oven");
        SmokeSpawner smoke = Utils.FindChild(oven.transform, "SmokeSpawner").GetComponent<SmokeSpawner>();
        oven.RPC_AddItem(0, "BreadDough");
        World.Frames();
        Assert.True(oven.m_haveFireObject.activeSelf);
        Assert.True(oven.m_haveFuelObject.activeSelf);
        // This is SetSlotVisual's format: item, status, then " on fire" when the fire was lit as
        // the slot was drawn.
        Assert.Equal("BreadDough NotDone on fire", oven.m_slotVisuals[0]);
        Assert.True(smoke.enabled);
        With(Configs.fe_oven, false, () =>
        {
            World.Frames();
            Assert.False(smoke.enabled);
        });
    }

    [Fact]
    public void CookedFood_PopsOutWhileAutoPopIsOn_AndStaysWhileOff()
    {
        CookingStation oven = World.Oven("piece_oven");
        oven.transform.position = new Vector3(123f, 0f, 0f);
        // FindObjectsOfTypeAll also returns drops left by earlier tests, so only Bread lying at x
        // 123, where this oven stands, is counted.
        int Dropped() => Resources.FindObjectsOfTypeAll<ItemDrop>().Count(i => i.name == "Bread" && i.transform.position.x == 123f);
        oven.RPC_AddItem(0, "BreadDough");
        oven.RPC_AddItem(0, "BreadDough");
        World.Frames(3);
        Assert.Equal(2, Dropped());
        With(Configs.autoPopCookedFood, false, () =>
        {
            oven.RPC_AddItem(0, "BreadDough");
            World.Frames(3);
            oven.GetSlot(0, out string item, out _, out CookingStation.Status status, out _);
            // With auto-pop off, the third dough finishes as Bread and stays Done on slot 0, which
            // the earlier pop had freed, and the count of drops stays at 2.
            Assert.Equal(("Bread", CookingStation.Status.Done, 2), (item, status, Dropped()));
        });
    }

    [Fact]
    public void SmelterHover_BothSwitchesEndWithTheState_UnlessHiddenOrOff()
    {
        Smelter smelter = World.Smelter("smelter", "CopperOre");
        Assert.EndsWith("\nAutomatic fuel: on", smelter.OnHoverAddOre());
        Assert.EndsWith("\nAutomatic fuel: on", smelter.OnHoverAddFuel());
        foreach ((ConfigEntry<bool> setting, bool value) in new[] { (Configs.turnOffHud, true), (AutomaticFuelPlugin._configEnabled, false), (Configs.isOn, false) })
            With(setting, value, () =>
            {
                Assert.DoesNotContain("Automatic fuel", smelter.OnHoverAddOre());
                Assert.DoesNotContain("Automatic fuel", smelter.OnHoverAddFuel());
            });
    }

    [Fact]
    public void FireplaceHover_EndsWithItsMode_HiddenByTurnOffHudOnly()
    {
        Fireplace torch = World.Torch();
        Assert.EndsWith("\nMode: normal", torch.GetHoverText());
        With(Configs.isOn, false, () => Assert.EndsWith("\nMode: normal", torch.GetHoverText()));
        With(Configs.turnOffHud, true, () => Assert.DoesNotContain("Mode", torch.GetHoverText()));
    }

    [Fact]
    public void SmelterFuel_KeptFullWhileOn_BurnsAfterThePanelSwitchesItOff_RefilledWhenOnAgain()
    {
        Smelter smelter = World.Smelter("smelter", "CopperOre");
        void Smelt()
        {
            for (int i = 0; i < 3; i++) smelter.OnAddOre(World.Item("CopperOre"));
            World.Frames(3);
        }
        void PanelSwitch()
        {
            World.Look(smelter);
            World.Press(KeyCode.F7);
            World.Click("Automatic fuel");
            World.Press(KeyCode.F7);
        }
        // UpdateSmelter returns early while the queue is empty, but a Harmony postfix still runs,
        // so this frame fills the smelter to 20 before any ore arrives.
        World.Frames();
        Smelt();
        // Each frame smelts one ore and burns m_fuelPerProduct, then the refuel postfix tops the
        // smelter back up, giving 3 bars and 20 fuel.
        Assert.Equal((3, 20f), (smelter.GetOutputAmount(), smelter.GetFuel()));
        PanelSwitch();
        Assert.EndsWith("Automatic fuel: off", smelter.OnHoverAddOre());
        Assert.EndsWith("Automatic fuel: off", smelter.OnHoverAddFuel());
        Smelt();
        // With auto fuel off, three more ores burn 1 each: 20 − 3 = 17, and the output is 3 + 3 =
        // 6.
        Assert.Equal((6, 17f), (smelter.GetOutputAmount(), smelter.GetFuel()));
        PanelSwitch();
        Assert.EndsWith("Automatic fuel: on", smelter.OnHoverAddFuel());
        Assert.Equal(20f, smelter.GetFuel());
    }

    [Fact]
    public void FilterPanel_OpensOnASmelter_StoresWhatItAllows_AndFreesTheCursorWhileOpen()
    {
        // CopperOre is listed twice, yet the panel shows it on a single row.
        Smelter smelter = World.Smelter("smelter", "CopperOre", "TinOre", "CopperOre");
        PlayerController controller = World.Player.GetComponent<PlayerController>();
        World.Look(null);
        World.Press(KeyCode.F7);
        Assert.False(FilterPanel.IsOpen);
        Assert.Equal("Look at a smelter to choose what it takes", MessageHud.Shown.Last());

        World.Look(smelter);
        Event.current.mousePosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
        World.Press(KeyCode.F7);
        // After the switch come the fuel line, the queue as count/m_maxOre, one row per distinct
        // ore and the Apply button.
        Assert.Equal(new[] { "[x] Automatic fuel", "Fuel: Coal 20/20", "Queue empty (0/10)", "[x]Copper ore", "[x]Tin ore", "[Apply]" },
            GUI.Drawn.SkipWhile(l => !l.Contains("Automatic fuel")).Take(6));
        Assert.Equal((false, true, CursorLockMode.None, false), (controller.TakeInput(), Cursor.visible, Cursor.lockState, GameCamera.instance.m_mouseCapture));
        float distance = GameCamera.instance.m_distance;
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        World.Frames();
        // With the pointer at the screen centre, a scroll notch leaves the camera distance
        // unchanged.
        Assert.Equal(distance, GameCamera.instance.m_distance);
        Event.current.mousePosition = Vector2.zero;
        World.Frames();
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        World.Frames();
        // At (0,0) the same notch lowers the distance by 1 × m_zoomSens.
        Assert.Equal(distance - 1f, GameCamera.instance.m_distance);

        World.Click("Tin ore");
        World.Click("Apply");
        Assert.Equal((false, true, CursorLockMode.Locked, true), (FilterPanel.IsOpen, controller.TakeInput(), Cursor.lockState, GameCamera.instance.m_mouseCapture));
        // Tin was unticked before Apply, so tin is refused and copper still goes in.
        Assert.Equal((false, true), (smelter.OnAddOre(World.Item("TinOre")), smelter.OnAddOre(World.Item("CopperOre"))));

        World.Press(KeyCode.F7);
        World.Click("Allow all");
        Assert.True(smelter.OnAddOre(World.Item("TinOre")));

        World.Press(KeyCode.F7);
        World.Click("Copper ore");
        World.Click("Tin ore");
        World.Click("Apply");
        // With both ores unticked and applied, the smelter takes neither.
        Assert.Equal((false, false), (smelter.OnAddOre(World.Item("TinOre")), smelter.OnAddOre(World.Item("CopperOre"))));

        World.Press(KeyCode.F7);
        World.Click("Close");
        Assert.False(FilterPanel.IsOpen);
        World.Press(KeyCode.F7);
        World.Press(KeyCode.F7);
        // Two presses open and then shut the panel.
        Assert.False(FilterPanel.IsOpen);
    }

    [Fact]
    public void FilterPanel_WearsTheGamesArtAndFonts()
    {
        World.Look(World.Smelter("smelter", "CopperOre"));
        World.Press(KeyCode.F7);
        World.Press(KeyCode.F7);
        Assert.True(PanelUi.HaveArt);
        Assert.All(new[] { PanelUi.Window, PanelUi.Row, PanelUi.Button, PanelUi.Separator }, Assert.NotNull);
        // The sprites and fonts that Game.Awake registers under these names are the ones the panel
        // picks up.
        Assert.Equal(("Norsebold", "AveriaSerifLibre-Bold"), (PanelUi.TitleFont.name, PanelUi.BodyFont.name));
    }

    [Fact]
    public void Filter_NoneOrEmptyAcceptsAll_SemicolonNothing_AListOnlyItsOwn()
    {
        Smelter smelter = World.Smelter("smelter", "CopperOre", "TinOre");
        ZNetView nv = smelter.m_nview;
        Assert.True(TastyUtils.IsItemAllowedByFilter(nv, "CopperOre"));
        TastyUtils.SetAllowedOres(smelter, "");
        Assert.True(TastyUtils.IsItemAllowedByFilter(nv, "CopperOre"));
        // An empty filter lets everything through, but IronScrap has no conversion, and the
        // postfix only narrows a true result, never widens a false one.
        Assert.False(smelter.IsItemAllowed("IronScrap"));
        TastyUtils.SetAllowedOres(smelter, ";");
        Assert.False(TastyUtils.IsItemAllowedByFilter(nv, "CopperOre"));
        TastyUtils.SetAllowedOres(smelter, "CopperOre;IronScrap");
        Assert.Equal((true, false), (smelter.IsItemAllowed("CopperOre"), smelter.IsItemAllowed("TinOre")));
        // The match is on whole names, so "Copper" is refused even though "CopperOre" is listed.
        Assert.False(TastyUtils.IsItemAllowedByFilter(nv, "Copper"));
    }

    [Fact]
    public void BlastFurnace_IsSeededWithItsOwnMetals_OnlyWhereNoFilterWasStored()
    {
        Smelter furnace = World.Smelter("blastfurnace", "BlackMetalScrap", "FlametalOre", "BlackMetalScrap");
        World.Look(furnace);
        World.Press(KeyCode.F7);
        World.Press(KeyCode.F7);
        // Duplicates are dropped and first-seen order is kept, giving two names joined by ";".
        Assert.Equal("BlackMetalScrap;FlametalOre", TastyUtils.AllowedOres(furnace.m_nview));

        Smelter smelter = World.Smelter("smelter", "CopperOre"), cleared = World.Smelter("blastfurnace", "FlametalOre");
        TastyUtils.SetAllowedOres(cleared, "");
        BlastFurnacePatch.ApplyBlastFurnaceMetals(smelter);
        BlastFurnacePatch.ApplyBlastFurnaceMetals(cleared);
        // The smelter's name does not start with "blastfurnace", so it stays at null; the cleared
        // furnace already has "" stored, which is not null, so it is not seeded again.
        Assert.Equal((null, ""), (TastyUtils.AllowedOres(smelter.m_nview), TastyUtils.AllowedOres(cleared.m_nview)));
    }
}
