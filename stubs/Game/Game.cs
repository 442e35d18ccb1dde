// Stand-ins for the rest of the game that the plug-in touches: the local player and what it looks at,
// its controller, the message HUD, input and camera, fireplaces, items, smoke, child lookup, and the
// game's UI art and fonts (blank placeholders here).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour
{
    // The game's UI atlas and fonts arrive with its scene; here they are blank placeholders under the
    // game's names.
    private void Awake()
    {
        Texture2D atlas = new(256, 256) { name = "UIAtlas" };
        string[] sprites = { "woodpanel_serverlist", "BraidLineHorisontalMedium", "button", "button_highlight", "button_pressed", "skill_bkg" };
        for (int i = 0; i < sprites.Length; i++)
            Sprite.Create(atlas, new Rect(i % 4 * 64, i / 4 * 64, 64, 64), new Vector2(0.5f, 0.5f), 100f, new Vector4(8, 8, 8, 8)).name = sprites[i];
        new Font("AveriaSerifLibre-Bold");
        new Font("Norsebold");
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public GameObject m_hovering;
    public bool m_teleporting;

    private void Awake() => m_localPlayer = this;
    public bool IsTeleporting() => m_teleporting;
    public GameObject GetHoverObject() => m_hovering;
    public void Message(MessageHud.MessageType type, string msg) => MessageHud.ShowMessage(type, msg);
}

public class PlayerController : MonoBehaviour
{
    // The game refuses input while a menu or the chat is open; no such thing is open here.
    public bool TakeInput() => true;
}

public static class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    /// <summary>Every message shown, localised.</summary>
    public static readonly List<string> Shown = new();
    public static void ShowMessage(MessageType type, string text)
    {
        text = Localization.instance?.Localize(text) ?? text;
        Shown.Add(text);
        Console.WriteLine($"  [{type} message] {text}");
    }
}

public static class ZInput
{
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public bool m_mouseCapture = true;
    public float m_distance = 4f;
    public float m_zoomSens = 1f;

    private void Awake() => instance = this;
    private void Update() => m_distance -= ZInput.GetMouseScrollWheel() * m_zoomSens;
}

public class Fireplace : MonoBehaviour
{
    public string m_name = "";
    public float m_maxFuel = 10f;
    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();
    public string GetHoverText() => Localization.instance.Localize($"{m_name} ( $piece_fire_fuel {m_nview.GetZDO().GetFloat("fuel"):0}/{m_maxFuel:0} )");
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
        }
        public SharedData m_shared = new();
    }
    public ItemData m_itemData = new();
}

// Puffs smoke while enabled; nothing is drawn here.
public class SmokeSpawner : MonoBehaviour { }

public static class Utils
{
    /// <summary>The first descendant of the given name, depth first, or null.</summary>
    public static Transform FindChild(Transform aParent, string aName)
    {
        for (int i = 0; i < aParent.childCount; i++)
        {
            Transform child = aParent.GetChild(i);
            if (child.name == aName) return child;
            Transform found = FindChild(child, aName);
            if (found != null) return found;
        }
        return null;
    }
}
