using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LocalizationManager;
using UnityEngine;

namespace AutomaticFuel
{
    /// <summary>
    /// Where the game's own panel pieces come from.
    ///
    /// The pixels of each sprite are copied out on demand (a GPU blit + ReadPixels) and the nine-slice borders
    /// are taken from the sprite's own border. The copies are cached and marked HideAndDontSave. If any of it
    /// is missing, the panel simply keeps its built-in look.
    /// </summary>
    internal static class PanelUi
    {
        internal static Texture2D Window;
        internal static RectOffset WindowBorder;
        internal static Texture2D WindowShadow;   // the outer halo, drawn just behind and larger than the window
        internal static Texture2D WindowEdge;
        internal static RectOffset WindowEdgeBorder;
        internal static Texture2D Row;
        internal static Texture2D RowHover;
        internal static Texture2D RowActive;
        internal static Texture2D Button;
        internal static Texture2D ButtonHover;
        internal static Texture2D ButtonActive;
        internal static RectOffset ButtonBorder;
        internal static Texture2D Separator;
        private static Texture2D _bar;

        // A fixed amount of white laid over the panel art.
        private const float WindowLift = 0.1f;
        private const float RowLift = 0.1f;
        private const float ButtonLift = 0.15f;

        internal static Font BodyFont;
        internal static Font TitleFont;

        internal static bool ArtResolved;        // true only once we have actually looked
        internal static bool HaveArt;
        private static bool _looked;

        /// <summary>
        /// Runs its work at most once per session. Every texture here is built once and kept for
        /// the life of the game.
        /// </summary>
        internal static void Ensure()
        {
            if (_looked) return;
            // Set before the work, so a throw part-way through is not retried on every later call.
            // ArtResolved is still set in the catch.
            _looked = true;
            try
            {
                // The game's own window backing and the inset cards its list rows sit on, each brightened
                // by a set amount of white laid over it.
                Window = Brighten(Copy("woodpanel_serverlist", out WindowBorder), WindowLift);
                // The same sprite as Window, left unbrightened, with its own border.
                WindowEdge = Copy("woodpanel_serverlist", out WindowEdgeBorder);
                Separator = Copy("BraidLineHorisontalMedium", out _);
                // Generated rather than copied, so the halo exists even when none of the game's
                // sprites are found.
                WindowShadow = Rounded(new Color(0f, 0f, 0f, 0.6f), new Color(0f, 0f, 0f, 0.35f), new Color(0f, 0f, 0f, 0.6f));
                Button = Brighten(Copy("button", out ButtonBorder), ButtonLift);
                ButtonHover = Brighten(Copy("button_highlight", out _), ButtonLift);
                ButtonActive = Brighten(Copy("button_pressed", out _), ButtonLift);
                Row = Brighten(Copy("skill_bkg", out _), RowLift);

                FindFonts(Resources.FindObjectsOfTypeAll<Font>());
                // LoadAll is the second search and runs only if the first missed a font. FindFonts
                // never replaces a font it already found.
                if (BodyFont == null || TitleFont == null) FindFonts(Resources.LoadAll<Font>(""));
                if (TitleFont == null) TitleFont = BodyFont;   // the game's title font, or its body font if we cannot get that

                // Hover and pressed derive from the lightened art.
                RowHover = Tint(Row, new Color(1.15f, 1.12f, 1.05f, 1f));
                RowActive = Tint(Row, new Color(0.85f, 0.85f, 0.85f, 1f));

                // Only the window decides this. Buttons, rows and the separator may still be null
                // when HaveArt is true.
                HaveArt = Window != null;
                ArtResolved = true;
                AutomaticFuelPlugin.Dbgl(HaveArt
                    ? "Panel art: game window " + (Row != null ? "and rows" : "(no rows)") + ", buttons " + (Button != null ? "game" : "built-in") + "."
                    : "Panel art: the game's sprites were not found; keeping the built-in look.", true);
            }
            catch (Exception e)
            {
                ArtResolved = true;
                AutomaticFuelPlugin.Dbgl("Panel art unavailable: " + e.Message, true);
            }
        }

        /// <summary>All loaded sprites by name, gathered once on first use.</summary>
        private static Dictionary<string, Sprite> _sprites;
        private static Sprite Find(string name)
        {
            // Built once. Sprites loaded after the first call are never seen. When names repeat,
            // the first sprite found keeps the name.
            if (_sprites == null)
            {
                _sprites = new Dictionary<string, Sprite>();
                foreach (Sprite s in Resources.FindObjectsOfTypeAll<Sprite>())
                {
                    if (s != null && !_sprites.ContainsKey(s.name)) _sprites[s.name] = s;
                }
            }
            Sprite match;
            return _sprites.TryGetValue(name, out match) ? match : null;
        }

        /// <summary>Copies the part of a sprite's atlas that the sprite covers into its own Texture2D (row 0 at the bottom, like every GPU texture).</summary>
        private static Texture2D Copy(string name, out RectOffset border)
        {
            border = null;
            Sprite sprite = Find(name);
            // A tightly meshed sprite drawn inside its rect would copy pixels it never shows, so
            // such sprites are refused.
            if (sprite == null || sprite.texture == null || !CoversOwnRect(sprite)) return null;
            Rect uv;
            if (!UvRect(sprite, out uv)) return null;
            int w = Mathf.RoundToInt(sprite.rect.width), h = Mathf.RoundToInt(sprite.rect.height);
            if (w <= 0 || h <= 0) return null;

            // Blit changes the active render texture, so the caller's is restored in the finally.
            RenderTexture previous = RenderTexture.active;
            RenderTexture temp = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            try
            {
                // The scale and offset map the whole temporary texture onto just the sprite's part
                // of the atlas. Example: uv (0.5, 0.25, 0.25, 0.5) samples atlas u 0.5–0.75 and v
                // 0.25–0.75.
                Graphics.Blit(sprite.texture, temp, new Vector2(uv.width, uv.height), new Vector2(uv.x, uv.y));
                RenderTexture.active = temp;
                Texture2D result = new Texture2D(w, h, TextureFormat.RGBA32, false, false) { name = "AutomaticFuel_" + name };
                result.wrapMode = TextureWrapMode.Clamp;
                result.hideFlags = HideFlags.HideAndDontSave;
                // ReadPixels reads from RenderTexture.active, so it must follow the assignment
                // above. Apply uploads the read pixels.
                result.ReadPixels(new Rect(0f, 0f, w, h), 0, 0);
                result.Apply();

                Vector4 b = sprite.border;
                if (b != Vector4.zero)
                    border = new RectOffset(Mathf.RoundToInt(b.x), Mathf.RoundToInt(b.z), Mathf.RoundToInt(b.w), Mathf.RoundToInt(b.y));
                return result;
            }
            finally
            {
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temp);
            }
        }

        /// <summary>
        /// The sprite's rect in its own texture's UV space, bottom-left origin. Results are cached per sprite.
        /// </summary>
        private static bool UvRect(Sprite sprite, out Rect uv)
        {
            // A failure is cached as an empty rect, and its zero width reports false again without
            // recomputing.
            if (UvCache.TryGetValue(sprite, out uv)) return uv.width > 0f;
            bool result = ComputeUvRect(sprite, out uv);
            // The whole cache is dropped once it passes 512 entries, which bounds its growth.
            if (UvCache.Count > 512) UvCache.Clear();
            UvCache[sprite] = result ? uv : new Rect();   // failures are cached too
            return result;
        }

        private static readonly Dictionary<Sprite, Rect> UvCache = new Dictionary<Sprite, Rect>();

        private static bool ComputeUvRect(Sprite sprite, out Rect uv)
        {
            uv = new Rect();
            // Rotated packed sprites are not handled.
            if (sprite.packed && sprite.packingRotation != SpritePackingRotation.None) return false;
            Vector2[] outline = sprite.uv;
            if (outline == null || outline.Length == 0) return false;
            Vector2 min = outline[0], max = outline[0];
            // The bounding box of all the sprite's uvs.
            for (int i = 1; i < outline.Length; i++) { min = Vector2.Min(min, outline[i]); max = Vector2.Max(max, outline[i]); }
            uv = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            return uv.width > 0f && uv.height > 0f;
        }

        /// <summary>
        /// True when the sprite's mesh covers its whole rect, so copying the rect copies exactly the drawn art.
        /// </summary>
        private static bool CoversOwnRect(Sprite sprite)
        {
            Vector2[] verts = sprite.vertices;
            if (verts == null || verts.Length == 0) return false;
            Vector2 min = verts[0], max = verts[0];
            for (int i = 1; i < verts.Length; i++) { min = Vector2.Min(min, verts[i]); max = Vector2.Max(max, verts[i]); }
            // Example: mesh bounds of 1.28 units at 100 pixels per unit give 128 px.
            Vector2 extent = (max - min) * sprite.pixelsPerUnit;   // drawn size in pixels = mesh bounds in units x PPU
            // Allows 1.5 px of rounding between the mesh and the rect.
            return Mathf.Abs(extent.x - sprite.rect.width) <= 1.5f && Mathf.Abs(extent.y - sprite.rect.height) <= 1.5f;
        }

        /// <summary>Lays a fixed amount of white over an image. No-op on a null texture.</summary>
        private static Texture2D Brighten(Texture2D source, float amount)
        {
            // Returns the source itself, not a copy, when amount is zero or less. Alpha moves
            // toward white too, so a fully transparent pixel ends at alpha 0.1 with a lift of 0.1.
            // Example: 0.5 with a lift of 0.1 gives 0.55.
            if (source == null || amount <= 0f) return source;
            Color[] pixels = source.GetPixels();
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.Lerp(pixels[i], Color.white, amount);
            Texture2D result = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false, false);
            result.wrapMode = TextureWrapMode.Clamp;
            result.hideFlags = HideFlags.HideAndDontSave;
            result.SetPixels(pixels);
            result.Apply();
            return result;
        }

        /// <summary>
        /// A small rounded-corner panel: <paramref name="fill"/> inside, <paramref name="edge"/> along the outline,
        /// and a band between them blended toward <paramref name="inner"/>.
        /// </summary>
        private static Texture2D Rounded(Color fill, Color edge, Color inner)
        {
            const int size = 16;
            const float corner = 4f;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float px = x + 0.5f, py = y + 0.5f;
                    // How far the pixel centre lies past the corner inset. It is zero across the
                    // straight middle band.
                    float dx = Mathf.Max(corner - px, 0f, px - (size - corner));
                    float dy = Mathf.Max(corner - py, 0f, py - (size - corner));
                    // Example: pixel (0,0) has dx = dy = 3.5 and dist 0.95, so it takes the edge
                    // colour at alpha 0. The centre has dist −4 and takes the fill.
                    float dist = Mathf.Sqrt(dx * dx + dy * dy) - corner;   // distance outside the rounded rectangle
                    Color c;
                    // A dist of −2 or less gives fill, a dist in (−2, −1] gives the blended band,
                    // and anything above −1 gives the edge.
                    if (dist <= -2f) c = fill;
                    else if (dist > -1f) c = edge;
                    else c = new Color(Mathf.Lerp(fill.r, inner.r, inner.a), Mathf.Lerp(fill.g, inner.g, inner.a), Mathf.Lerp(fill.b, inner.b, inner.a), fill.a);
                    // Alpha is full at dist ≤ −0.5 and zero at dist ≥ 0.5.
                    c.a *= Mathf.Clamp01(0.5f - dist);   // anti-aliases the curve
                    pixels[y * size + x] = c;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }

        private static Texture2D Tint(Texture2D source, Color multiply)
        {
            if (source == null) return null;
            Color[] pixels = source.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color(pixels[i].r * multiply.r, pixels[i].g * multiply.g, pixels[i].b * multiply.b, pixels[i].a * multiply.a);
            Texture2D result = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false, false);
            result.wrapMode = TextureWrapMode.Clamp;
            result.hideFlags = HideFlags.HideAndDontSave;
            result.SetPixels(pixels);
            result.Apply();
            return result;
        }

        private static void FindFonts(Font[] fonts)
        {
            foreach (Font f in fonts)
            {
                if (f == null) continue;
                // The else means one font never fills both slots. A slot already filled is kept.
                if (BodyFont == null && f.name == "AveriaSerifLibre-Bold") BodyFont = f;
                else if (TitleFont == null && f.name == "Norsebold") TitleFont = f;
            }
        }

        /// <summary>
        /// Paints a game sprite inside a rectangle, at its own aspect ratio, with a small drop shadow.
        /// </summary>
        internal static void Icon(Rect r, Sprite sprite)
        {
            Rect uv;
            // Drawing happens only on Repaint. A sprite whose uv cannot be resolved draws nothing.
            if (sprite == null || Event.current.type != EventType.Repaint || !UvRect(sprite, out uv)) return;

            Texture texture = sprite.texture;
            // The visible proportions: the uv region scaled by the atlas dimensions.
            float aspect = uv.width * texture.width / Mathf.Max(1f, uv.height * texture.height);
            // Wide art fills the width and is centred vertically. Example: r 64 × 64 with aspect 2
            // gives 64 × 32 at y + 16.
            Rect fitted = aspect >= 1f
                ? new Rect(r.x, r.y + (r.height - r.width / aspect) * 0.5f, r.width, r.width / aspect)
                : new Rect(r.x + (r.width - r.height * aspect) * 0.5f, r.y, r.height * aspect, r.height);
            // A drop shadow, then the icon.
            Color previous = GUI.color;
            // The shadow's alpha scales with the caller's alpha, so fading the GUI fades the
            // shadow too.
            GUI.color = new Color(0f, 0f, 0f, 0.6f * previous.a);
            GUI.DrawTextureWithTexCoords(new Rect(fitted.x + 1.5f, fitted.y + 1.5f, fitted.width, fitted.height), texture, uv, true);

            // Restored before the icon, so the icon draws in the caller's colour and GUI.color is
            // left unchanged.
            GUI.color = previous;
            GUI.DrawTextureWithTexCoords(fitted, texture, uv, true);
        }

        /// <summary>Draws a label with a drop shadow behind it.</summary>
        internal static void Label(Rect r, string text, GUIStyle style)
        {
            if (Event.current.type == EventType.Repaint)
            {
                // The caller's style is changed only for the shadow pass and restored straight
                // after.
                Color normal = style.normal.textColor;
                style.normal.textColor = ShadowColor;
                style.Draw(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), text, false, false, false, false);
                style.normal.textColor = normal;
            }
            // Runs for every event, not just Repaint, so the label still takes part in layout and
            // input.
            GUI.Label(r, text, style);
        }

        private static readonly Color ShadowColor = new Color(0f, 0f, 0f, 0.85f);
    }
}
