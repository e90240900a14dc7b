/*
 * Lets a player pick catalogued artwork for a sign through an in-game window. Catalog reads
 * style/label/title rows from catalog.tsv under an artwork root and maps valid IDs to JPEG paths.
 * Two TextureCache instances load those images, check their size and evict the least recently used
 * unpinned entry. Picker draws the window with PickerArt's skinned controls and sends the chosen
 * ID to the sign's SignSkin with a request token, which Acknowledge must match. MenuPatch skips
 * the game menu's Update while the picker is open, in the frame it closes and in the frame after.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace RunestoneSigns
{
    /// <summary>
    /// Entries are keyed "style/label". A missing catalog.tsv leaves the catalog empty, while any
    /// malformed or duplicate row throws and stops construction.
    /// </summary>
    public sealed class Catalog
    {
        public readonly string Root;
        /// <summary>
        /// The ordinal comparer makes IDs case-sensitive, which fits SafeId allowing only
        /// lowercase.
        /// </summary>
        public readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>(StringComparer.Ordinal);
        public Catalog(string root)
        {
            Root = root;
            string tsv = Path.Combine(root, "catalog.tsv");
            // An empty catalog is what Picker later reports as artwork not installed.
            if (!File.Exists(tsv)) return;
            foreach (string line in File.ReadAllLines(tsv))
                if (!line.StartsWith("#") && !string.IsNullOrWhiteSpace(line))
                {
                    // Lines starting with "#" and blank lines are skipped. A row must have exactly
                    // three tab-separated fields, so a tab inside the title throws. For example
                    // "oak\tflour\tFlour Sacks" becomes ID "oak/flour".
                    string[] f = line.Split('\t');
                    if (f.Length != 3 || !Styles.Contains(f[0]) || !SafeId(f[1]) || f[2].Length > 80)
                        throw new InvalidDataException("Invalid catalog entry");
                    // Neither field can contain a slash, so every ID has exactly one, which
                    // PathFor turns into a subfolder.
                    string id = f[0] + "/" + f[1];
                    if (Entries.ContainsKey(id))
                        throw new InvalidDataException("Duplicate catalog ID");
                    Entries.Add(id, new Entry { Id = id, Style = f[0], Label = f[1], Title = f[2] });
                }
        }
        /// <summary>
        /// Styles and StyleNames are parallel: index i names the same style in both, and Picker
        /// stores only that index.
        /// </summary>
        public static readonly string[] Styles = {
            "oak", "ironbound-oak", "dvergr-workshop", "druid-grove",
            "royal-longhouse", "frosthold", "ashen-forge", "harvest-hearth" };
        public static readonly string[] StyleNames = { "Oak", "Ironbound Oak",
            "Dvergr Workshop", "Druid Grove", "Royal Longhouse", "Frosthold",
            "Ashen Forge", "Harvest Hearth" };
        /// <summary>
        /// Accepts 1 to 80 characters: a lowercase letter or digit first, then letters, digits or
        /// hyphens. \A and \z anchor the whole string, so a trailing newline fails.
        /// </summary>
        public static bool SafeId(string id) { return id != null && Regex.IsMatch(id,
            @"\A[a-z0-9][a-z0-9-]{0,79}\z"); }
        /// <summary>
        /// The longest real ID is 15 + 1 + 80 = 96 characters, so the 120 limit only rejects
        /// strings before the lookup.
        /// </summary>
        public bool Valid(string id) { return id != null && id.Length <= 120 &&
            Entries.ContainsKey(id); }
        /// <summary>
        /// Only catalogued IDs reach the filesystem. For example "oak/flour" with thumb set gives
        /// Root/thumbs/oak/flour.jpg.
        /// </summary>
        public string PathFor(string id, bool thumb) {
            if (!Valid(id))
                return null;
            return Path.Combine(Root, thumb ? "thumbs" : "signs", id.Replace('/', Path.DirectorySeparatorChar) + ".jpg");
        }
        /// <summary>
        /// A null query acts as "", which every title contains. Ordinal sorting puts uppercase
        /// titles before lowercase ones.
        /// </summary>
        public IEnumerable<Entry> Search(string style, string query) {
            return Entries.Values.Where(e => e.Style == style &&
                e.Title.IndexOf(query ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(e => e.Title, StringComparer.Ordinal);
        }
        public sealed class Entry {
            public string Id, Style, Label, Title;
        }
    }

    /// <summary>
    /// The thumbs flag picks both the folder and the exact pixel size a file must have.
    /// </summary>
    public sealed class TextureCache : IDisposable
    {
        private readonly Catalog catalog;
        private readonly Dictionary<string, Item> items = new Dictionary<string, Item>();
        private readonly int capacity;
        private readonly bool thumbs;
        /// <summary>
        /// Incremented on each hit or load, so the smallest Tick marks the least recently used
        /// entry.
        /// </summary>
        private long clock;
        public int Count { get { return items.Count; } }
        public TextureCache(Catalog catalog, int capacity, bool thumbs) { this.catalog = catalog; this.capacity = capacity; this.thumbs = thumbs; }
        /// <summary>
        /// Returns null for an unknown ID, a missing file, a full cache with every entry pinned, a
        /// file over 1 MiB, a decode failure or the wrong dimensions. A true pin adds one pin,
        /// which a later Release must undo.
        /// </summary>
        public Texture2D Get(string id, bool pin = false) {
            if (!catalog.Valid(id))
                return null;
            Item item;
            if (items.TryGetValue(id, out item)) {
                item.Tick = ++clock;
                if (pin) item.Pins++;
                return item.Texture;
            }
            string path = catalog.PathFor(id, thumbs);
            if (!File.Exists(path)) return null;
            // Eviction happens before decoding, so a load that fails still frees a slot. With
            // capacity 0 the items are always empty and no victim exists, so nothing is ever
            // loaded.
            if (items.Count >= capacity) {
                var victim = items.Where(p => p.Value.Pins == 0).OrderBy(p => p.Value.Tick).FirstOrDefault();
                // FirstOrDefault on an empty sequence yields a default pair whose Key is null.
                if (victim.Key == null) return null;
                // Unity textures are not freed by garbage collection, so they are destroyed
                // explicitly.
                UnityEngine.Object.Destroy(victim.Value.Texture); items.Remove(victim.Key);
            }
            Texture2D texture = null;
            try {
                byte[] data = File.ReadAllBytes(path);
                if (data.Length > 1048576) return null;
                // The 2x2 size is a placeholder that LoadImage replaces. Passing true makes the
                // texture non-readable after upload.
                texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
                // Full images must be exactly 512x282 and thumbnails 160x88. Anything else is
                // destroyed rather than cached.
                if (!ImageConversion.LoadImage(texture, data, true) || texture.width != (thumbs ? 160 : 512) ||
                    texture.height != (thumbs ? 88 : 282)) {
                    UnityEngine.Object.Destroy(texture); return null;
                }
                texture.wrapMode = TextureWrapMode.Clamp;
                items.Add(id, new Item { Texture = texture, Pins = pin ? 1 : 0, Tick = ++clock });
                return texture;
            } catch (Exception) {
                if (texture) UnityEngine.Object.Destroy(texture);
                return null;
            }
        }
        /// <summary>
        /// Clamping at zero keeps extra releases harmless. The entry stays cached and becomes
        /// evictable once its pins reach zero.
        /// </summary>
        public void Release(string id) { Item item; if (id != null && items.TryGetValue(id, out item)) item.Pins = Math.Max(0, item.Pins - 1); }
        /// <summary>
        /// Destroys pinned textures too, so no caller may keep using them afterwards.
        /// </summary>
        public void Dispose() { foreach (Item item in items.Values) if (item.Texture) UnityEngine.Object.Destroy(item.Texture); items.Clear(); }
        private sealed class Item { public Texture2D Texture; public int Pins; public long Tick; }
    }

    /// <summary>
    /// Holds one editing session for one sign. target set means open, and every exit path goes
    /// through Close.
    /// </summary>
    public sealed class Picker
    {
        private readonly Plugin plugin;
        private readonly PickerArt art;
        private Sign target;
        private SignSkin skin;
        private string selected = "";
        /// <summary>
        /// The skin value read at Show. It is sent with each request and refreshed only after an
        /// "Applied" reply.
        /// </summary>
        private string expected = "";
        private int style, page;
        private string query = "", status = "";
        /// <summary>
        /// Increased per submit, so Acknowledge drops replies to earlier requests.
        /// </summary>
        private int token;
        /// <summary>
        /// Measured in unscaled time, so the six-second wait ignores time scale.
        /// </summary>
        private float deadline;
        private bool pending;
        private string previewId;
        private Texture2D preview;
        private Texture2D background;
        private bool focusSearch;
        /// <summary>
        /// The last frame number in which MenuPatch blocks the menu.
        /// </summary>
        public static int SuppressMenuThrough;

        /// <summary>
        /// Unity's bool conversion treats a destroyed sign as closed.
        /// </summary>
        public bool Open { get { return target; } }
        /// <summary>
        /// The background image is optional. A file that fails to decode is destroyed and leaves no
        /// background.
        /// </summary>
        public Picker(Plugin plugin) {
            this.plugin = plugin;
            art = new PickerArt(plugin.Catalog.Root);
            string bg = Path.Combine(plugin.Catalog.Root, "ui", "picker-background.png");
            if (File.Exists(bg)) {
                background = new Texture2D(2, 2);
                if (!ImageConversion.LoadImage(background, File.ReadAllBytes(bg), true)) {
                    UnityEngine.Object.Destroy(background);
                    background = null;
                }
            }
        }
        /// <summary>
        /// Closing first releases the previous preview pin. The current skin is preselected, with
        /// its style tab, only if it is catalogued; otherwise the last style index is kept.
        /// </summary>
        public void Show(Sign s) {
            Close();
            target = s;
            skin = s.GetComponent<SignSkin>();
            expected = skin.Current;
            selected = plugin.Catalog.Valid(expected) ? expected : "";
            if (selected != "") style = Array.IndexOf(Catalog.Styles, plugin.Catalog.Entries[selected].Style);
            query = ""; page = 0;
            status = "Choose a style and label. Native sign text stays saved.";
            focusSearch = true;
        }
        /// <summary>
        /// Clearing keyboardControl and hotControl stops the search field or a held button keeping
        /// input after the window goes away. Suppression runs to the next frame.
        /// </summary>
        public void Close() {
            target = null; skin = null; pending = false; ReleasePreview();
            GUIUtility.keyboardControl = 0;
            GUIUtility.hotControl = 0;
            SuppressMenuThrough = Time.frameCount + 1;
            GameCamera.instance?.UpdateMouseCapture();
        }
        public void Dispose() { Close(); art.Dispose(); if (background) UnityEngine.Object.Destroy(background); }
        /// <summary>
        /// Runs per frame. It closes when the skin is gone, the local player may no longer edit, or
        /// Escape is pressed. A timeout clears pending but keeps the token, so a late reply is
        /// still ignored.
        /// </summary>
        public void Tick() {
            if (!Open) return;
            if (!skin || !SignSkin.CanEdit(target, Player.m_localPlayer)) { Close(); return; }
            if (ZInput.GetKeyDown(KeyCode.Escape, true)) { Close(); return; }
            if (pending && Time.unscaledTime > deadline) { pending = false; status = "No confirmation. Owner may lack the mod; reopen before retrying."; }
        }
        /// <summary>
        /// Only the exact message "Applied" closes the picker. Any other reply is shown as status
        /// and leaves it open.
        /// </summary>
        public void Acknowledge(SignSkin source, int request, string message) {
            if (!Open || source != skin || request != token || !pending) return;
            pending = false; status = message;
            if (message == "Applied") { expected = skin.Current; Close(); }
        }
        /// <summary>
        /// Must run whenever the selection changes or the picker closes. Otherwise pinned full
        /// images pile up and block eviction.
        /// </summary>
        private void ReleasePreview() { if (previewId != null) plugin.Full.Release(previewId); previewId = null; preview = null; }
        /// <summary>
        /// Allows one request at a time. An empty id means restore vanilla. When Apply returns
        /// false, no reply is awaited.
        /// </summary>
        private void Submit(string id) {
            if (pending) return;
            pending = true; deadline = Time.unscaledTime + 6; token++; status = "Waiting for sign owner.";
            if (!skin.Apply(id, expected, token)) { pending = false; status = "Could not apply. Check range and access."; }
        }
        /// <summary>
        /// Called for every IMGUI event, so state changes can happen in any pass. Layout uses a
        /// virtual 1100x700 panel.
        /// </summary>
        public void Draw() {
            if (!Open) return;
            if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape) { Event.current.Use(); Close(); return; }
            Matrix4x4 old = GUI.matrix;
            Color oldColor = GUI.color;
            Color oldBackground = GUI.backgroundColor;
            bool oldEnabled = GUI.enabled;
            // Fits 1140x740 to leave a margin. At 1920x1080: min(1.684, 1.459) = 1.459, so the
            // panel is about 1605x1021 at offset (157, 29).
            float scale = Mathf.Min(Screen.width / 1140f, Screen.height / 740f);
            GUI.matrix = Matrix4x4.TRS(new Vector2((Screen.width - 1100 * scale) / 2, (Screen.height - 700 * scale) / 2), Quaternion.identity, new Vector3(scale, scale, 1));
            // The finally block restores GUI state on every early return.
            try {
                GUI.color = new Color(.09f, .12f, .13f, .98f);
                GUI.DrawTexture(new Rect(0, 0, 1100, 700), Texture2D.whiteTexture);
                GUI.color = Color.white;
                GUI.backgroundColor = Color.white;
                if (background) GUI.DrawTexture(new Rect(0, 0, 1100, 700), background, ScaleMode.StretchToFill);
                art.Ensure();
                GUIStyle title = new GUIStyle(GUI.skin.label) { fontSize = 28, fontStyle = FontStyle.Bold };
                GUIStyle small = new GUIStyle(GUI.skin.label) { fontSize = 16, wordWrap = true };
                GUIStyle centered = new GUIStyle(small) { fontSize = 14, alignment = TextAnchor.MiddleCenter };
                title.normal.textColor = new Color(.98f, .88f, .64f);
                small.normal.textColor = new Color(.92f, .91f, .85f);
                centered.normal.textColor = small.normal.textColor;
                art.Glyph(new Rect(30, 20, 48, 48), "icon");
                art.Glyph(new Rect(200, 26, 700, 46), "title");
                GUI.Label(new Rect(32, 78, 1000, 24), "A place for everything | Choose the mark for your stores", small);
                if (art.Button(new Rect(1028, 32, 36, 36), "", false, "Close picker")) { Close(); return; }
                art.Glyph(new Rect(1034, 38, 24, 24), "close");
                GUI.enabled = !pending;
                // Changing style resets the page and the selection and unpins the preview.
                for (int i = 0; i < Catalog.Styles.Length; i++) if (art.Button(new Rect(28, 104 + i * 60, 190, 52), Catalog.StyleNames[i], i == style, "")) { style = i; page = 0; selected = ""; ReleasePreview(); }
                GUI.SetNextControlName("runestone-search");
                string search = art.Search(new Rect(238, 104, 510, 30), query);
                if (search != query) { query = search; page = 0; }
                art.Glyph(new Rect(245, 108, 22, 22), "search");
                // Focus is requested only during Repaint, and only once per Show.
                if (focusSearch && Event.current.type == EventType.Repaint) {
                    GUI.FocusControl("runestone-search");
                    focusSearch = false;
                }
                // The placeholder is drawn only while the field is empty and unfocused.
                if (query.Length == 0 && GUI.GetNameOfFocusedControl() != "runestone-search")
                    GUI.Label(new Rect(274, 106, 450, 26), "Search labels...", small);
                Catalog.Entry[] all = plugin.Catalog.Search(Catalog.Styles[style], query).ToArray();
                // Ceiling of the count divided by 9, with a minimum of 1. For example 10 results
                // give (10+8)/9 = 2 pages, and 0 results give 1.
                int pages = Math.Max(1, (all.Length + 8) / 9);
                // Pulls the page back when a new query shrinks the results.
                page = Mathf.Clamp(page, 0, pages - 1);
                for (int i = 0; i < 9 && page * 9 + i < all.Length; i++) {
                    var e = all[page * 9 + i];
                    // A 3x3 grid. For example i = 4 is column 1, row 1, at (408, 276).
                    Rect r = new Rect(238 + i % 3 * 170, 140 + i / 3 * 136, 162, 128);
                    if (art.Card(r, selected == e.Id)) { selected = e.Id; ReleasePreview(); }
                    // Thumbnails are not pinned, so paging can evict them.
                    Texture2D thumb = plugin.Thumbs.Get(e.Id);
                    if (thumb) GUI.DrawTexture(new Rect(r.x + 6, r.y + 6, 150, 83), thumb, ScaleMode.ScaleToFit);
                    GUI.Label(new Rect(r.x + 8, r.y + 90, 146, 33), e.Title, centered);
                }
                if (all.Length == 0) GUI.Label(new Rect(248, 180, 480, 100), plugin.Catalog.Entries.Count == 0 ?
                    "Artwork is not installed. This development build cannot apply skins." :
                    "No labels match your search.", small);
                GUI.enabled = !pending && page > 0;
                if (art.Button(new Rect(238, 554, 80, 32), "", false, "Previous page")) page--;
                art.Glyph(new Rect(264, 558, 28, 24), "left");
                GUI.enabled = !pending;
                GUI.Label(new Rect(328, 556, 330, 30), (page + 1) + " / " + pages + " | " + all.Length + " labels", small);
                GUI.enabled = !pending && page < pages - 1;
                if (art.Button(new Rect(668, 554, 80, 32), "", false, "Next page")) page++;
                art.Glyph(new Rect(694, 558, 28, 24), "right");
                GUI.enabled = true;
                GUI.Label(new Rect(774, 104, 286, 30), "SELECTED SIGN", small);
                // The full image is pinned, so thumbnail churn cannot evict it. If the load fails,
                // previewId stays null and the load is retried on the next pass.
                if (selected != "" && previewId != selected) { ReleasePreview(); preview = plugin.Full.Get(selected, true); if (preview) previewId = selected; }
                art.PreviewFrame(new Rect(768, 134, 298, 176));
                if (preview) {
                    GUI.DrawTexture(new Rect(774, 140, 286, 164), preview, ScaleMode.ScaleToFit);
                }
                GUI.Label(new Rect(774, 324, 286, 78), selected != "" ? plugin.Catalog.Entries[selected].Title : "Select a label to preview", new GUIStyle(title) { fontSize = 22, wordWrap = true });
                GUI.Label(new Rect(774, 410, 286, 150), "Apply changes the artwork only.\n\nRestore vanilla reveals your original sign text.\n\nEscape or Cancel discards this selection.", small);
                GUI.Label(new Rect(28, 596, 1044, 36), status, small);
                GUI.enabled = !pending;
                // Returning skips the rest of this pass after the request is sent.
                if (art.Button(new Rect(36, 628, 190, 38), "Restore vanilla")) { Submit(""); return; }
                GUI.enabled = true;
                if (art.Button(new Rect(774, 628, 140, 38), "Cancel")) { Close(); return; }
                // Apply needs a loaded preview, so only IDs whose full image passed the size
                // checks can be submitted.
                GUI.enabled = !pending && selected != "" && preview;
                if (art.Button(new Rect(924, 628, 140, 38), "Apply", true)) Submit(selected);
            } finally { GUI.enabled = oldEnabled; GUI.backgroundColor = oldBackground; GUI.color = oldColor; GUI.matrix = old; }
        }
    }

    [HarmonyPatch(typeof(Menu), "Update")]
    internal static class MenuPatch
    {
        /// <summary>
        /// Returning false skips Menu.Update. When Plugin.Instance or Picker is null, the
        /// comparison is true and only the frame check decides.
        /// </summary>
        private static bool Prefix() {
            return Plugin.Instance?.Picker?.Open != true && Time.frameCount > Picker.SuppressMenuThrough;
        }
    }

    /// <summary>
    /// Control images are optional. A missing file leaves that style state with no background
    /// image.
    /// </summary>
    internal sealed class PickerArt : IDisposable
    {
        private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        private GUIStyle button, disabled, selected, card, selectedCard, field, frame;

        public PickerArt(string root) {
            string[] names = { "button-normal", "button-hover", "button-pressed",
                "button-disabled", "button-selected", "frame-normal",
                "frame-selected", "frame-preview", "frame-focus", "glyph-left",
                "glyph-right", "glyph-close", "glyph-search", "icon", "title" };
            foreach (string name in names) {
                string path = Path.Combine(root, "ui", "controls", name + ".png");
                if (!File.Exists(path)) continue;
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;
                if (ImageConversion.LoadImage(texture, File.ReadAllBytes(path), true)) textures[name] = texture;
                else UnityEngine.Object.Destroy(texture);
            }
        }
        private Texture2D Get(string name) {
            Texture2D texture;
            return textures.TryGetValue(name, out texture) ? texture : null;
        }
        /// <summary>
        /// GUI.skin can only be read inside OnGUI, so the styles are built on the first draw call
        /// and then reused.
        /// </summary>
        public void Ensure() {
            if (button != null) return;
            Color text = new Color(.96f, .93f, .84f);
            button = new GUIStyle(GUI.skin.button) {
                fontSize = 16, fontStyle = FontStyle.Bold,
                border = new RectOffset(20, 20, 10, 10),
                padding = new RectOffset(14, 14, 5, 5),
                alignment = TextAnchor.MiddleCenter
            };
            button.normal.background = Get("button-normal");
            button.hover.background = Get("button-hover");
            button.active.background = Get("button-pressed");
            button.focused.background = Get("button-hover");
            foreach (GUIStyleState state in new[] { button.normal, button.hover,
                button.active, button.focused }) state.textColor = text;
            // The selected, disabled and card styles copy button and override only some states.
            selected = new GUIStyle(button);
            selected.normal.background = Get("button-selected");
            selected.focused.background = Get("button-selected");
            selected.normal.textColor = new Color(.72f, 1f, .95f);
            disabled = new GUIStyle(button);
            disabled.normal.background = Get("button-disabled");
            disabled.normal.textColor = new Color(.68f, .68f, .65f);
            card = new GUIStyle(button) {
                border = new RectOffset(12, 12, 12, 12),
                padding = new RectOffset(5, 5, 5, 5)
            };
            card.normal.background = Get("frame-normal");
            card.hover.background = Get("frame-focus");
            card.active.background = Get("frame-selected");
            card.focused.background = Get("frame-focus");
            selectedCard = new GUIStyle(card);
            selectedCard.normal.background = Get("frame-selected");
            field = new GUIStyle(GUI.skin.textField) {
                fontSize = 16, border = new RectOffset(12, 12, 12, 12),
                padding = new RectOffset(34, 12, 5, 5),
                alignment = TextAnchor.MiddleLeft
            };
            field.normal.background = Get("frame-normal");
            field.focused.background = Get("frame-focus");
            field.hover.background = Get("frame-focus");
            field.active.background = Get("frame-focus");
            foreach (GUIStyleState state in new[] { field.normal, field.focused,
                field.hover, field.active }) state.textColor = text;
            frame = new GUIStyle(card);
            frame.normal.background = Get("frame-preview");
        }
        /// <summary>
        /// The disabled style is chosen whenever GUI.enabled is false, so greyed buttons follow
        /// Picker's enabled flags.
        /// </summary>
        public bool Button(Rect rect, string text, bool chosen = false, string tooltip = "") {
            Ensure();
            return GUI.Button(rect, new GUIContent(text, tooltip), !GUI.enabled ? disabled :
                chosen ? selected : button);
        }
        public bool Card(Rect rect, bool chosen) {
            Ensure();
            return GUI.Button(rect, GUIContent.none, chosen ? selectedCard : card);
        }
        public string Search(Rect rect, string text) {
            Ensure();
            // The search text is limited to 80 characters.
            return GUI.TextField(rect, text, 80, field);
        }
        public void PreviewFrame(Rect rect) {
            Ensure();
            GUI.Box(rect, GUIContent.none, frame);
        }
        public void Glyph(Rect rect, string name) {
            // "icon" and "title" are used as-is, and other names get a "glyph-" prefix. A missing
            // texture draws nothing.
            Texture2D texture = Get(name == "icon" || name == "title" ? name : "glyph-" + name);
            if (texture) GUI.DrawTexture(rect, texture, ScaleMode.ScaleToFit);
        }
        /// <summary>
        /// Destroys every loaded texture. Styles built by Ensure still refer to these textures.
        /// </summary>
        public void Dispose() {
            foreach (Texture2D texture in textures.Values) if (texture) UnityEngine.Object.Destroy(texture);
            textures.Clear();
        }
    }
}
