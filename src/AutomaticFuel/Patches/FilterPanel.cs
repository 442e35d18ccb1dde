/*
 * All of the panel's state lives in static fields shared by its methods, so only one station can
 * be edited at a time. ToggleForHoveredSmelter finds the hovered Smelter, snapshots one Row per
 * input with its current filter state and captures the cursor. Draw is called on each IMGUI pass;
 * it renders the status, the rows and the buttons, and it edits only the rows' Allowed flags.
 * Nothing reaches the station until Apply writes the allowed prefabs or AllowAll clears the
 * filter. Both, like the close button, end in Close, which restores the cursor and discards the
 * rows. Draw also measures its content so the next pass can size the panel to fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
namespace AutomaticFuel.Patches;

// Pick which inputs a Smelter will accept.
//
// Opens on a keybind while looking at a station, is drawn from AutomaticFuelPlugin's IMGUI
// pass, and frees the cursor while it is up. Player input is blocked while the panel is open,
// and mouse-wheel scrolling over the panel is swallowed so the world camera does not zoom.
internal static class FilterPanel
{
    // One input. Prefab is what the filter is keyed on, Display is the localised item name
    // shown on the row, Allowed is the pending toggle state.
    private sealed class Row
    {
        public string Prefab;
        public string Display;
        public bool Allowed;
    }

    /// <summary>
    /// Set only by ToggleForHoveredSmelter and cleared by Close; the TakeInput patch reads it
    /// through IsOpen.
    /// </summary>
    private static bool _open;
    private static Rect _panelRect;
    /// <summary>
    /// The station being edited; Apply and the status lines both read it, and Close sets it back to
    /// null.
    /// </summary>
    private static Smelter _target;
    private static List<Row> _rows = new();
    private static Vector2 _scroll;

    public static bool IsOpen => _open;
    private static bool _stylesBuilt;
    /// <summary>
    /// Lets the layout log line appear once per opening; it is reset on open and on Close.
    /// </summary>
    private static bool _geometryLogged;
    /// <summary>
    /// Counts EnsureStyles passes made while the branded art is not yet resolved.
    /// </summary>
    private static int _styleAttempts;
    private static GUIStyle _panelStyle;
    private static GUIStyle _titleStyle;
    private static GUIStyle _helpStyle;
    private static GUIStyle _toggleStyle;
    private static GUIStyle _buttonStyle;
    private static GUIStyle _testStyle;
    private static GUIStyle _sliderLabelStyle;
    private static GUIStyle _sliderValueStyle;
    private static Texture2D _dimTexture;

    private static readonly Color Green = new(0.6078431f, 0.8784314f, 0.4784314f);
    private static readonly Color Cream = new(0.7254902f, 0.6784314f, 0.59607846f);
    private const string GreenHex = "#9be07a";
    private const string CreamHex = "#b9ad98";
    private const string GoldHex = "#e8c77e";

    /// <summary>
    /// Height measured on the previous Draw pass. A value of -1 means nothing has been measured
    /// yet, and Draw then uses the largest allowed height.
    /// </summary>
    private static float _contentHeight = -1;
    /// <summary>
    /// Must match _toggleStyle.fixedHeight, which is set from it, because the panel height counts
    /// rows times this value instead of measuring them.
    /// </summary>
    private const float RowHeight = 34f;
    private const float RowSlack = 4f;
    /// <summary>
    /// Cursor and camera state saved when input is captured and put back when it is released.
    /// </summary>
    private static CursorLockMode _previousLockState;
    private static bool _previousCursorVisible;
    private static bool _previousMouseCapture;
    /// <summary>
    /// Cleared at the start of every Draw and set only while the open panel lies under the mouse;
    /// the scroll wheel patch zeroes scrolling while it is true.
    /// </summary>
    internal static bool MouseOverPanel;

    public static void ToggleForHoveredSmelter()
    {
        if (TastyUtils.IsHeadless()) return;

        // A second press while the panel is open closes it, without looking at what is hovered.
        if (_open)
        {
            Close();
            return;
        }

        Player player = Player.m_localPlayer;
        if (player == null)
            return;

        GameObject hover = player.GetHoverObject();
        // GetComponentInParent lets a hover on any child object of the station find the Smelter
        // itself.
        Smelter smelter = hover != null ? hover.GetComponentInParent<Smelter>() : null;
        if (smelter == null)
        {
            player.Message(MessageHud.MessageType.Center,
                TastyUtils.Loc("$autofuel_nothing_to_toggle"));
            return;
        }
        ZNetView nv = smelter.GetComponent<ZNetView>();
        // The rows read the current filter from this view, so without a valid ZDO the panel stays
        // closed.
        if (nv == null || !nv.IsValid() || nv.GetZDO() == null)
            return;

        // Seed a Blast Furnace's allowed list with its metals before the rows are built.
        Smelters.BlastFurnacePatch.ApplyBlastFurnaceMetals(smelter);

        _target = smelter;
        _rows = BuildRows(smelter, nv);
        _scroll = Vector2.zero;
        _geometryLogged = false;
        AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo($"[AutomaticFuel] filter panel: station={smelter.m_name} " +
                       $"conversions={smelter.m_conversion.Count} rows={_rows.Count}");
        _open = true;
        // Input is captured last, after every early return, so the cursor is only freed when the
        // panel really opens.
        SetInputCaptured(true);
    }

    public static void Close()
    {
        SetInputCaptured(false);
        _open = false;
        _target = null;
        _rows = new List<Row>();
        // Resetting the height makes the next opening start at the largest height until its own
        // content is measured.
        _contentHeight = -1;
        _geometryLogged = false;
    }

    private static void SetInputCaptured(bool captured)
    {
        GameCamera cam = GameCamera.instance;
        if (captured)
        {
            // The previous state is saved before it is overwritten, so the release branch can
            // restore exactly what the game had.
            _previousLockState = Cursor.lockState;
            _previousCursorVisible = Cursor.visible;
            if (cam != null)
            {
                _previousMouseCapture = cam.m_mouseCapture;
                cam.m_mouseCapture = false;
            }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            if (cam != null)
                cam.m_mouseCapture = _previousMouseCapture;
            Cursor.lockState = _previousLockState;
            Cursor.visible = _previousCursorVisible;
        }
    }

    // One row per distinct prefab the Smelter's conversion list takes in. Conversions that
    // share an input prefab are collapsed to one row.
    private static List<Row> BuildRows(Smelter smelter, ZNetView nv)
    {
        List<Row> rows = new();
        HashSet<string> seen = new();
        foreach (Smelter.ItemConversion conversion in smelter.m_conversion)
        {
            if (conversion == null || conversion.m_from == null) continue;

            string prefab = conversion.m_from.name;
            // seen.Add returns false for a prefab already listed, so the first conversion with a
            // given input decides its row. Two conversions that take the same input therefore give
            // one row.
            if (string.IsNullOrEmpty(prefab) || !seen.Add(prefab)) continue;

            // The shared name goes through Localize when Localization exists. When the name is
            // missing, the prefab name is shown instead.
            string display = conversion.m_from.m_itemData?.m_shared?.m_name;
            if (string.IsNullOrEmpty(display))
                display = prefab;
            else if (Localization.instance != null)
                display = Localization.instance.Localize(display);

            rows.Add(new Row
            {
                Prefab = prefab,
                Display = display,
                Allowed = TastyUtils.IsItemAllowedByFilter(nv, prefab),
            });
        }
        return rows;
    }

    private static void Apply()
    {
        if (_target == null)
        {
            Close();
            return;
        }

        // The allowed prefabs are joined with semicolons in row order: with row A on, B off and C
        // on, the value is A;C.
        string csv = string.Join(";",
            _rows.Where(r => r.Allowed).Select(r => r.Prefab));
        // When every row is off, the value becomes a single semicolon, so it does not match the
        // empty value that AllowAll writes to make the station accept everything.
        if (csv.Length == 0) csv = ";";

        TastyUtils.SetAllowedOres(_target, csv);
        AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo($"[AutomaticFuel] input filter applied to {TastyUtils.StationName(_target, "smelter")}: '{csv}'");
        Close();
    }

    private static void AllowAll()
    {
        if (_target != null)
        {
            // Writes an empty list, which the log below reports as accepting everything, whatever
            // the rows' toggles say.
            TastyUtils.SetAllowedOres(_target, "");
            AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo($"[AutomaticFuel] input filter cleared on " +
                           $"{TastyUtils.StationName(_target, "smelter")} - it accepts everything");
        }
        Close();
    }

    public static void Draw()
    {
        // Reset before the open check, so a closed panel never stops the camera from zooming.
        MouseOverPanel = false;
        if (!_open) return;

        // Headless has no IMGUI system, so the panel is simply closed there.
        if (TastyUtils.IsHeadless())
        {
            Close();
            return;
        }

        EnsureStyles();

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _dimTexture);

        float maxHeight = Mathf.Min(710f, Screen.height - 40f);
        float minHeight = Mathf.Min(200f, maxHeight);
        // On a 1080-pixel screen, maxHeight is min(710, 1040) = 710 and minHeight is 200. The
        // first pass, with nothing measured, uses 710; a later measurement of 422 gives a
        // 422-pixel panel placed at y = (1080 - 422) / 3, about 219.
        float panelH = _contentHeight > 0 ? Mathf.Clamp(_contentHeight, minHeight, maxHeight) : maxHeight;
        // The panel is 400 wide and centred horizontally; dividing the spare height by 3 places it
        // above the vertical centre.
        Rect r = new(Screen.width / 2f - 200f, (Screen.height - panelH) / 3f, 400f, panelH);
        _panelRect = r;
        MouseOverPanel = Event.current != null && _panelRect.Contains(Event.current.mousePosition);

        if (PanelUi.WindowShadow != null)
            GUI.DrawTexture(new Rect(r.x - 8, r.y + 4, r.width + 18, r.height + 18),
                PanelUi.WindowShadow, ScaleMode.StretchToFill);

        GUILayout.BeginArea(r, _panelStyle);

        GUILayout.Label("<b> Automatic Fuel - " +
            TastyUtils.Loc("$autofuel_panel_title") + "</b>",
            _titleStyle);
        GUILayout.Label(
            TastyUtils.Loc("$autofuel_panel_help"),
            _helpStyle);
        GUILayout.Label(TastyUtils.Loc("$autofuel_panel_test"),
            _testStyle);
        GUILayout.Space(6);

        TastyUtils.StationStatus status = TastyUtils.GetStationStatus(_target);
        int statusLines = 0;
        if (status != null)
        {
            string toggleLabel = "<color=" + (status.Enabled ? GreenHex : CreamHex) + ">" +
                TastyUtils.Loc("$autofuel_panel_enabled") + "</color>";
            // GUILayout.Toggle returns the clicked state, so a difference from status.Enabled
            // means the user clicked, and the station is flipped. The label changes on the next
            // pass, when the status is read again.
            if (GUILayout.Toggle(status.Enabled, " " + toggleLabel, _toggleStyle) != status.Enabled)
                TastyUtils.ToggleStationOnOff(_target);

            statusLines = 3;
            if (!status.Enabled)
            {
                GUILayout.Label(
                    TastyUtils.Loc("$autofuel_panel_off_note"),
                    _helpStyle);
                statusLines++;
            }
            string fuelName = status.FuelName;
            if (!string.IsNullOrEmpty(fuelName))
                GUILayout.Label(Amount(TastyUtils.Loc("$autofuel_panel_fuel"), fuelName,
                    status.Fuel.ToString("0"), status.MaxFuel), _helpStyle);
            GUILayout.Label(status.QueueName == null
                    ? Amount(TastyUtils.Loc("$autofuel_panel_queue_empty"), null,
                        status.QueueSize.ToString(), status.MaxOre)
                    : Amount(TastyUtils.Loc("$autofuel_panel_smelting"), status.QueueName,
                        status.QueueSize.ToString(), status.MaxOre),
                _helpStyle);
            if (status.Ready > 0)
            {
                GUILayout.Label(
                    TastyUtils.Loc("$autofuel_panel_ready").Replace("{count}", status.Ready.ToString()),
                    _helpStyle);
                statusLines++;
            }
            GUILayout.Space(6);
        }

        if (PanelUi.Separator != null)
        {
            GUILayout.Space(4);
            Rect sep = GUILayoutUtility.GetRect(1f, 15f, GUILayout.ExpandWidth(true));
            // The rect is reserved on every event so the layout stays the same between passes, but
            // the texture is drawn only on Repaint.
            if (Event.current.type == EventType.Repaint)
                GUI.DrawTexture(sep, PanelUi.Separator, ScaleMode.StretchToFill);
            GUILayout.Space(4);
        }

        // The panel height for the next pass is the header's measured height plus the rows.
        Rect regionRect = GUILayoutUtility.GetRect(1f, 1f, GUILayout.ExpandWidth(true));
        float regionY = regionRect.yMax;
        float rowsWidth = 400f - _panelStyle.padding.left - _panelStyle.padding.right;
        float measuredRowsHeight;
        if (_rows.Count == 0)
            measuredRowsHeight = _helpStyle.CalcHeight(
                new GUIContent(TastyUtils.Loc("$autofuel_panel_no_inputs")), rowsWidth);
        else
            measuredRowsHeight = _rows.Count * RowHeight + RowSlack;
        // The 50 matches the space kept at the bottom for the buttons, and the padding adds 10 + 6
        // from _panelStyle. The result sizes the panel on the next pass.
        _contentHeight = regionY + measuredRowsHeight + 50 + _panelStyle.padding.top + _panelStyle.padding.bottom;

        if (!_geometryLogged && regionY > 0)
        {
            _geometryLogged = true;
            AutomaticFuelPlugin.AutomaticFuelLogger.LogInfo($"[AutomaticFuel] filter panel layout: header={regionY:0} " +
                $"rows={measuredRowsHeight:0} ({_rows.Count}x{RowHeight:0}) panel={_contentHeight:0}");
        }

        _scroll = GUILayout.BeginScrollView(_scroll,
            GUILayout.ExpandHeight(true));

        if (_rows.Count == 0)
        {
            GUILayout.Label(
                TastyUtils.Loc("$autofuel_panel_no_inputs"),
                _helpStyle);
        }
        else
        {
            foreach (Row row in _rows)
                row.Allowed = GUILayout.Toggle(row.Allowed,
                    RowLabel(row), _toggleStyle);
        }

        GUILayout.EndScrollView();

        // Keeps the scroll view clear of the bottom 50 pixels, where the buttons are drawn in a
        // separate area laid over the panel.
        GUILayout.Space(50);
        GUILayout.EndArea();

        GUILayout.BeginArea(new Rect(r.x + 12, r.yMax - 50f,
            r.width - 24f, 38f));
        GUILayout.BeginHorizontal();
        // Each button ends in Close, so the panel is gone from the next pass on.
        if (GUILayout.Button(TastyUtils.Loc("$autofuel_panel_apply"), _buttonStyle)) Apply();
        if (GUILayout.Button(TastyUtils.Loc("$autofuel_panel_allow_all"), _buttonStyle)) AllowAll();
        if (GUILayout.Button(TastyUtils.Loc("$autofuel_panel_close"), _buttonStyle)) Close();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    // Loc templates reserve {amount} and {max} and, on the status lines, {name}.
    private static string Amount(string template, string name, string amount, int max)
    {
        template = template.Replace("{amount}", amount).Replace("{max}", max.ToString());
        return name == null ? template : template.Replace("{name}", name);
    }

    private static string RowLabel(Row row)
    {
        // Green marks an input that will be allowed and cream one that will be blocked, showing
        // the pending state before Apply.
        string colour = row.Allowed ? GreenHex : CreamHex;
        return $"<color={colour}>{row.Display}</color>";
    }

    public static void EnsureStyles()
    {
        if (_stylesBuilt) return;

        // The branded window/row/button art. Where a piece is not available yet,
        // fall back on solid-colour boxes.
        PanelUi.Ensure();

        Color bg = new Color(0.2f, 0.1f, 0, 0.9f);
        Color row = new Color(0.16f, 0.16f, 0.16f);
        Color rowHover = new Color(0.22f, 0.22f, 0.22f);
        Color rowActive = new Color(0.28f, 0.28f, 0.28f);
        Color buttonBg = new Color(1f, 0.6f, 0);
        Color hover = new Color(0.32f, 0.4f, 0.26f);
        Color active = new Color(0.3f, 0.5f, 0.2f);

        _panelStyle = new GUIStyle(GUI.skin.box);
        // Each ?? falls back to a Solid texture when the branded piece is missing.
        _panelStyle.normal.background = PanelUi.Window ?? Solid(bg);
        if (PanelUi.WindowBorder != null) _panelStyle.border = PanelUi.WindowBorder;
        _panelStyle.padding = new RectOffset(12, 12, 10, 6);

        _titleStyle = new GUIStyle(GUI.skin.label);
        _titleStyle.normal.textColor = Green;
        _titleStyle.fontSize = 19;
        _titleStyle.richText = true;

        _helpStyle = new GUIStyle(GUI.skin.label);
        _helpStyle.normal.textColor = Color.white;
        _helpStyle.fontSize = 17;
        _helpStyle.wordWrap = true;
        _helpStyle.richText = true;

        _testStyle = new GUIStyle(GUI.skin.label);
        _testStyle.normal.textColor = Color.cyan;
        _testStyle.fontSize = 17;
        _testStyle.wordWrap = true;
        _testStyle.richText = true;

        _toggleStyle = new GUIStyle(GUI.skin.toggle);
        _toggleStyle.normal.background = PanelUi.Row ?? Solid(row);
        _toggleStyle.hover.background = PanelUi.RowHover ?? Solid(rowHover);
        _toggleStyle.active.background = PanelUi.RowActive ?? Solid(rowActive);
        // The on-state backgrounds copy the off-state ones, so a checked row looks like an
        // unchecked one apart from its coloured label.
        _toggleStyle.onNormal.background = _toggleStyle.normal.background;
        _toggleStyle.onHover.background = _toggleStyle.hover.background;
        _toggleStyle.onActive.background = _toggleStyle.active.background;
        _toggleStyle.onNormal.textColor = Cream;
        _toggleStyle.onHover.textColor = Cream;
        _toggleStyle.onActive.textColor = Cream;
        _toggleStyle.fixedWidth = 0;
        _toggleStyle.contentOffset = Vector2.zero;
        _toggleStyle.normal.textColor = Cream;
        _toggleStyle.hover.textColor = Cream;
        _toggleStyle.active.textColor = Cream;
        _toggleStyle.fontSize = 18;
        _toggleStyle.richText = true;
        _toggleStyle.padding = new RectOffset(6, 6, 5, 5);
        _toggleStyle.margin = new RectOffset(0, 0, 0, 0);
        _toggleStyle.fixedHeight = RowHeight;
        _toggleStyle.alignment = TextAnchor.MiddleLeft;

        _buttonStyle = new GUIStyle(GUI.skin.button);
        _buttonStyle.normal.background = PanelUi.Button ?? Solid(buttonBg);
        _buttonStyle.hover.background = PanelUi.ButtonHover ?? Solid(hover);
        _buttonStyle.active.background = PanelUi.ButtonActive ?? Solid(active);
        if (PanelUi.ButtonBorder != null) _buttonStyle.border = PanelUi.ButtonBorder;
        // Black text is set only when the fallback orange button is used.
        if (PanelUi.Button == null)
        {
            _buttonStyle.normal.textColor = Color.black;
            _buttonStyle.hover.textColor = Color.black;
            _buttonStyle.active.textColor = Color.black;
        }
        _buttonStyle.fontSize = 16;
        _buttonStyle.padding = new RectOffset(10, 10, 7, 7);

        if (PanelUi.TitleFont != null) _titleStyle.font = PanelUi.TitleFont;
        if (PanelUi.BodyFont != null)
        {
            _helpStyle.font = PanelUi.BodyFont;
            _toggleStyle.font = PanelUi.BodyFont;
            _buttonStyle.font = PanelUi.BodyFont;
            _testStyle.font = PanelUi.BodyFont;
        }

        _sliderLabelStyle = new GUIStyle(GUI.skin.label);
        _sliderLabelStyle.normal.textColor = Color.white;
        _sliderLabelStyle.fontSize = 16;
        _sliderLabelStyle.wordWrap = false;
        _sliderLabelStyle.richText = true;

        _sliderValueStyle = new GUIStyle(_sliderLabelStyle);
        _sliderValueStyle.fontSize = 16;

        _dimTexture = Solid(new Color(0, 0, 0, 0.3f));

        // Rebuild the styles on each pass until the branded art is resolved,
        // giving up after 300 attempts.
        if (PanelUi.ArtResolved || ++_styleAttempts > 300)
            _stylesBuilt = true;
    }

    private static Texture2D Solid(Color color)
    {
        // A 1x1 texture that GUI styles stretch to fill; Apply uploads the pixel so it shows up
        // when drawn.
        Texture2D texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        return texture;
    }

    // While the panel is open the player takes no input; if the player is gone, the panel closes.
    [HarmonyPatch(typeof(PlayerController), "TakeInput")]
    internal static class PlayerController_TakeInput_WhilePanelOpen
    {
        [HarmonyPrefix]
        private static bool Prefix(ref bool __result)
        {
            if (!IsOpen) return true;
            if (Player.m_localPlayer == null)
            {
                // With no local player, the panel closes, which restores the cursor, and the
                // original method runs.
                Close();
                return true;
            }
            __result = false;
            return false;
        }
    }
}
