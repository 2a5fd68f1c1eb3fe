/*
 * Builds and drives a three-row panel of energy, thirst and hunger bars under the game Hud root.
 * Create makes the root object and Build adds the panel and its rows bottom to top, so energy sits
 * lowest, then sizes it with ApplySize and places it with Layout. Each shown frame, Update resizes
 * the panel if the percentage setting changed, applies the scale, re-runs Layout every half second
 * of unscaled time and smooths every bar toward the current value in Needs. Layout measures
 * vanilla elements in the root's parent space through LocalBounds, and Blocked uses the same
 * measurement to choose between the two automatic positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SurvivalNeeds
{
    /// <summary>
    /// The rounded status panel shown beside the vanilla health bars.
    ///
    /// It is built once under the game's own Hud root, so it uses the same font and canvas as the
    /// rest of the interface.
    /// </summary>
    public class NeedsHud : MonoBehaviour
    {
        /// <summary>
        /// Holds the parts of one bar so UpdateRow can recolour, resize and rescale them each
        /// frame; Color is the normal fill colour that is restored whenever the value is not low.
        /// </summary>
        private class Row
        {
            public RectTransform Fill;
            public Image FillImage;
            public Image Glow;
            public Image Track;
            public RectTransform Icon;
            public TMP_Text Text;
            public Color Color;
            /// <summary>Smoothed need fraction, -1 until the first update sets it.</summary>
            public float Shown = -1f;
        }

        private static readonly Color HungerColor = new Color(1.00f, 0.58f, 0.16f, 1f);
        private static readonly Color ThirstColor = new Color(0.25f, 0.64f, 1.00f, 1f);
        private static readonly Color EnergyColor = new Color(1.00f, 0.84f, 0.20f, 1f);
        /// <summary>
        /// Blended into the fill, glow, track and text of a row while its need is below the
        /// low-warning threshold.
        /// </summary>
        private static readonly Color LowColor = new Color(1.00f, 0.22f, 0.18f, 1f);
        private static readonly Color BackColor = new Color(0.040f, 0.045f, 0.055f, 0.62f);
        private static readonly Color TrackColor = new Color(0f, 0f, 0f, 0.55f);

        private const float Pad = 8f;       // inset of the rows inside the panel
        private const float RowH = 18f;     // height of one need row
        private const float Gap = 5f;       // space between rows
        private const float IconSize = 18f;
        private const float BarW = 118f;    // bar track width
        private const float BarH = 8f;      // bar thickness
        private const float TextW = 36f;    // percentage column
        /// <summary>
        /// Gap left between the vanilla health group and the panel when Layout places it to the
        /// right of the group or above it.
        /// </summary>
        private const float Margin = 14f;   // clear gap from a neighbouring element

        private Hud _hud;
        private RectTransform _root;
        private RectTransform _panel;
        private Image _panelImage;
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// Counts down in unscaled seconds; it starts at zero, so the first shown frame runs Layout
        /// again straight away.
        /// </summary>
        private float _layoutTimer;
        /// <summary>
        /// Last ShowPercentages value applied by ApplySize; Update compares the setting against it
        /// so the panel is resized only when the setting changes.
        /// </summary>
        private bool _lastPercent = true;

        // -------------------------------------------------------------- construction

        public static NeedsHud Create(Hud hud)
        {
            // The object has a RectTransform from the start and takes the Hud root's layer so it
            // renders with that interface; SetParent with false keeps its local values instead of
            // its world position.
            GameObject go = new GameObject("SurvivalNeedsHud", typeof(RectTransform));
            go.transform.SetParent(hud.m_rootObject.transform, false);
            go.layer = hud.m_rootObject.layer;
            NeedsHud c = go.AddComponent<NeedsHud>();
            c.Build(hud);
            return c;
        }

        private void Build(Hud hud)
        {
            _hud = hud;
            _root = (RectTransform)transform;
            _root.anchorMin = new Vector2(0.5f, 0.5f);
            _root.anchorMax = new Vector2(0.5f, 0.5f);
            // The pivot sits at the bottom-left so the local position places the panel's corner.
            _root.pivot = Vector2.zero;
            // With zero size the root has no area of its own; the panel below grows right and up
            // from the root's corner, which is the point Layout moves.
            _root.sizeDelta = Vector2.zero;

            // The panel is anchored and pivoted at the root's bottom-left, so its anchored
            // position of zero puts its corner exactly on the root position.
            _panel = NewRect("Panel", _root);
            _panel.anchorMin = Vector2.zero;
            _panel.anchorMax = Vector2.zero;
            _panel.pivot = Vector2.zero;
            _panel.anchoredPosition = Vector2.zero;

            _panelImage = _panel.gameObject.AddComponent<Image>();
            _panelImage.sprite = Icons.Rounded;
            _panelImage.type = Image.Type.Sliced;
            _panelImage.pixelsPerUnitMultiplier = 1.6f;
            _panelImage.color = BackColor;
            _panelImage.raycastTarget = false;

            // Borrows the font of the vanilla health text when it exists; otherwise every row
            // keeps the TextMeshPro default font.
            TMP_FontAsset font = hud.m_healthText != null ? hud.m_healthText.font : null;

            // Update reads the rows by index, so this order must hold: _rows[0] is energy,
            // _rows[1] thirst and _rows[2] hunger.
            _rows.Add(MakeRow("Energy", Icons.Energy, EnergyColor, 0, font));
            _rows.Add(MakeRow("Thirst", Icons.Thirst, ThirstColor, 1, font));
            _rows.Add(MakeRow("Hunger", Icons.Hunger, HungerColor, 2, font));

            // ApplySize has to run after the rows exist, because it turns their text objects on or
            // off.
            ApplySize();
            Layout();
        }

        /// <summary>
        /// Creates a child UI object on the parent's layer; every part of the panel is made through
        /// this method.
        /// </summary>
        private static RectTransform NewRect(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.layer = parent.gameObject.layer;
            return (RectTransform)go.transform;
        }

        /// <summary>
        /// Lays out one row from left to right as icon, 6-unit gap, bar track, 6-unit gap and
        /// percentage text, so the row is 18 + 6 + 118 + 6 + 36 = 184 units wide. The index stacks
        /// rows upward by RowH + Gap; index 2, for example, sits at y = 8 + 2 * 23 = 54.
        /// </summary>
        private Row MakeRow(string name, Sprite icon, Color color, int index, TMP_FontAsset font)
        {
            Row row = new Row { Color = color };

            RectTransform r = NewRect(name, _panel);
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.zero;
            r.pivot = Vector2.zero;
            r.anchoredPosition = new Vector2(Pad, Pad + index * (RowH + Gap));
            r.sizeDelta = new Vector2(IconSize + 6f + BarW + 6f + TextW, RowH);

            // ---- icon
            RectTransform iconRect = NewRect("Icon", r);
            iconRect.anchorMin = new Vector2(0f, 0.5f);
            iconRect.anchorMax = new Vector2(0f, 0.5f);
            iconRect.pivot = new Vector2(0.5f, 0.5f);
            // The icon is pivoted at its centre, so it sits half its size in from the row's left
            // edge and is vertically centred in the row.
            float iconCenter = IconSize * 0.5f;
            iconRect.anchoredPosition = new Vector2(iconCenter, 0f);
            iconRect.sizeDelta = new Vector2(IconSize, IconSize);
            Image ii = iconRect.gameObject.AddComponent<Image>();
            ii.sprite = icon;
            ii.preserveAspect = true;
            ii.raycastTarget = false;
            row.Icon = iconRect;

            // ---- bar track
            RectTransform track = NewRect("Track", r);
            track.anchorMin = new Vector2(0f, 0.5f);
            track.anchorMax = new Vector2(0f, 0.5f);
            track.pivot = new Vector2(0f, 0.5f);
            float barX = IconSize + 6f;
            track.anchoredPosition = new Vector2(barX, 0f);
            track.sizeDelta = new Vector2(BarW, BarH);
            row.Track = track.gameObject.AddComponent<Image>();
            row.Track.sprite = Icons.Rounded;
            row.Track.type = Image.Type.Sliced;
            row.Track.pixelsPerUnitMultiplier = 3.75f;
            row.Track.color = TrackColor;
            row.Track.raycastTarget = false;

            // ---- glow (behind the fill, shown only while critically low)
            RectTransform glow = NewRect("Glow", track);
            // The glow stretches over the whole track and extends 3 units past it on every side,
            // which makes it show as a red rim around the bar.
            glow.anchorMin = Vector2.zero;
            glow.anchorMax = Vector2.one;
            glow.offsetMin = new Vector2(-3f, -3f);
            glow.offsetMax = new Vector2(3f, 3f);
            row.Glow = glow.gameObject.AddComponent<Image>();
            row.Glow.sprite = Icons.Rounded;
            row.Glow.type = Image.Type.Sliced;
            row.Glow.pixelsPerUnitMultiplier = 15f / 7f;
            // The glow starts fully transparent; only the low branch of UpdateRow raises its
            // alpha.
            row.Glow.color = new Color(LowColor.r, LowColor.g, LowColor.b, 0f);
            row.Glow.raycastTarget = false;
            // As the first child of the track, the glow is drawn before the fill and so sits
            // behind it.
            glow.SetAsFirstSibling();

            // ---- fill
            RectTransform fill = NewRect("Fill", track);
            // The fill starts covering the whole track; UpdateRow then moves anchorMax.x to the
            // shown fraction, so the fill width is that fraction of BarW.
            fill.anchorMin = Vector2.zero;
            fill.anchorMax = Vector2.one;
            fill.offsetMin = Vector2.zero;
            fill.offsetMax = Vector2.zero;
            row.FillImage = fill.gameObject.AddComponent<Image>();
            row.FillImage.sprite = Icons.Rounded;
            row.FillImage.type = Image.Type.Sliced;
            row.FillImage.pixelsPerUnitMultiplier = 3.75f;
            row.FillImage.color = color;
            row.FillImage.raycastTarget = false;
            row.Fill = fill;

            // ---- glossy highlight across the top of the fill
            RectTransform shine = NewRect("Shine", fill);
            // The shine covers the upper 45 percent of the fill and, being the fill's child,
            // shrinks and hides along with it.
            shine.anchorMin = new Vector2(0f, 0.55f);
            shine.anchorMax = new Vector2(1f, 1f);
            shine.offsetMin = new Vector2(2f, 0f);
            shine.offsetMax = new Vector2(-2f, -1f);
            Image sh = shine.gameObject.AddComponent<Image>();
            sh.sprite = Icons.Rounded;
            sh.type = Image.Type.Sliced;
            sh.pixelsPerUnitMultiplier = 10f;
            sh.color = new Color(1f, 1f, 1f, 0.22f);
            sh.raycastTarget = false;

            // ---- percentage
            RectTransform t = NewRect("Text", r);
            t.anchorMin = new Vector2(0f, 0.5f);
            t.anchorMax = new Vector2(0f, 0.5f);
            t.pivot = new Vector2(0f, 0.5f);
            t.anchoredPosition = new Vector2(barX + BarW + 6f, 0f);
            t.sizeDelta = new Vector2(TextW, RowH);
            TextMeshProUGUI text = t.gameObject.AddComponent<TextMeshProUGUI>();
            if (font != null) text.font = font;
            text.fontSize = 13f;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            // No wrapping and overflow allowed keep a value such as "100%" on one line even if it
            // is slightly wider than the 36-unit column.
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Overflow;
            text.color = new Color(1f, 1f, 1f, 0.90f);
            text.raycastTarget = false;
            // Initial text only; UpdateRow overwrites it on the first shown frame whenever the
            // text object is active.
            text.text = "100%";
            row.Text = text;

            return row;
        }

        /// <summary>
        /// With percentages the width is 8 + 18 + 6 + 118 + 6 + 36 + 8 = 200, and without them it
        /// is 158. The height is 8 + 23 * 3 + 8 - 5 = 80, which is three rows, two gaps and padding
        /// at the top and bottom.
        /// </summary>
        private void ApplySize()
        {
            bool pct = Cfg.ShowPercentages.Value;
            _lastPercent = pct;

            float textAllowance = pct ? (6f + TextW) : 0f;
            float width = Pad + IconSize + 6f + BarW + textAllowance + Pad;
            float height = Pad + (RowH + Gap) * 3f + Pad - Gap;
            _panel.sizeDelta = new Vector2(width, height);

            // UpdateRow checks activeSelf on the text object, so hidden percentage text is also
            // never refreshed.
            for (int i = 0; i < _rows.Count; i++)
                _rows[i].Text.gameObject.SetActive(pct);
        }

        // -------------------------------------------------------------- per-frame

        private void Update()
        {
            Player p = Player.m_localPlayer;
            // While the panel is hidden, because the HUD setting is off, there is no local player
            // or the player is dead, the rest of Update is skipped, and the bars keep their last
            // smoothed values until the panel is shown again.
            bool show = Cfg.HudEnabled.Value && p != null && !p.IsDead();

            if (_panel.gameObject.activeSelf != show)
                _panel.gameObject.SetActive(show);

            if (!show) return;

            if (_lastPercent != Cfg.ShowPercentages.Value)
                ApplySize();

            float scale = Cfg.HudScale.Value;
            // Because the panel sits at the root's origin with a zero pivot, scaling grows it
            // right and up from the placed corner; Layout multiplies the size by the same scale
            // for its overlap test.
            _root.localScale = new Vector3(scale, scale, 1f);

            // Unscaled time keeps the layout refresh and the bar animation independent of
            // Time.timeScale.
            _layoutTimer -= Time.unscaledDeltaTime;
            if (_layoutTimer <= 0f)
            {
                _layoutTimer = 0.5f;
                Layout();
            }

            float dt = Time.unscaledDeltaTime;
            UpdateRow(_rows[0], Needs.Energy, dt);
            UpdateRow(_rows[1], Needs.Thirst, dt);
            UpdateRow(_rows[2], Needs.Hunger, dt);
        }

        /// <summary>
        /// Smooths each bar toward its target with a frame-rate independent factor of 1 - exp(-6 *
        /// dt); at 60 fps that moves about 9.5 percent of the remaining distance each frame. On the
        /// first call Shown is set straight to the target, so the bar does not sweep up from empty.
        /// </summary>
        private void UpdateRow(Row row, float value, float dt)
        {
            // Needs are treated as 0 to 100; the clamp keeps values outside that range from
            // overfilling or inverting the bar.
            float fraction = Mathf.Clamp01(value / 100f);

            if (row.Shown < 0f) row.Shown = fraction;
            row.Shown = Mathf.Lerp(row.Shown, fraction, 1f - Mathf.Exp(-6f * dt));
            // Snapping to the target once within 0.0005 lets the bar settle exactly, because an
            // exponential lerp never reaches it.
            if (Mathf.Abs(row.Shown - fraction) < 0.0005f) row.Shown = fraction;

            // A minimum visible fill keeps the rounded capsule intact all the way to an empty bar.
            const float minFraction = BarH / BarW;
            // BarH / BarW ≈ 0.068 of the track is one bar thickness, so the smallest fill is still
            // a full round cap. Values at or below 0.1% hide the fill entirely.
            float visible = row.Shown <= 0.001f ? 0f : Mathf.Max(row.Shown, minFraction);

            // For example, Shown 0.5 fills 59 of the 118 track units, and Shown 0.03 is raised to
            // the minimum of about 0.068, roughly 8 units.
            row.Fill.anchorMax = new Vector2(visible, 1f);
            row.FillImage.enabled = visible > 0f;

            // The warning uses the raw value rather than the smoothed one, so the pulse starts at
            // once even while the bar is still animating down.
            bool low = value < Cfg.LowWarningPercent.Value;
            if (low)
            {
                // The pulse swings between 0 and 1 about once a second; it moves the fill tint 25
                // to 75 percent toward LowColor, the glow alpha from 0.15 to 0.55 and the icon
                // scale from 1 to 1.14.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f);
                row.FillImage.color = Color.Lerp(row.Color, LowColor, 0.25f + 0.50f * pulse);
                row.Glow.color = new Color(LowColor.r, LowColor.g, LowColor.b, 0.15f + 0.40f * pulse);
                float grow = 1f + 0.14f * pulse;
                row.Icon.localScale = new Vector3(grow, grow, 1f);
                row.Track.color = Color.Lerp(TrackColor, new Color(0.35f, 0.02f, 0.02f, 0.7f), pulse);
            }
            else
            {
                row.FillImage.color = row.Color;
                row.Glow.color = new Color(LowColor.r, LowColor.g, LowColor.b, 0f);
                row.Icon.localScale = Vector3.one;
                row.Track.color = TrackColor;
            }

            if (row.Text.gameObject.activeSelf)
            {
                // The text shows the raw value rounded to a whole percent, not the smoothed bar,
                // and it is assigned only when the string changes.
                int percent = Mathf.RoundToInt(value);
                string s = percent + "%";
                if (row.Text.text != s) row.Text.text = s;
                row.Text.color = low
                    ? Color.Lerp(Color.white, LowColor, 0.6f)
                    : new Color(1f, 1f, 1f, 0.90f);
            }
        }

        // -------------------------------------------------------------- placement

        /// <summary>Bounds of a rect transform expressed in this panel's parent (canvas) space, or
        /// false when it is absent or currently hidden.</summary>
        private bool LocalBounds(RectTransform t, out Rect rect)
        {
            // Maps the four world corners into the root's parent space and keeps their minimum and
            // maximum, which yields an axis-aligned box even if a transform in between is scaled
            // or rotated.
            rect = default;
            if (t == null || !t.gameObject.activeInHierarchy) return false;

            Vector3[] corners = new Vector3[4];
            t.GetWorldCorners(corners);

            // This is the same space in which Layout writes the root's localPosition, so a rect
            // measured here can be compared directly with the panel position.
            Transform space = _root.parent;
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 w in corners)
            {
                Vector3 local = space.InverseTransformPoint(w);
                min = Vector2.Min(min, local);
                max = Vector2.Max(max, local);
            }

            rect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            // A vanilla bar can report a degenerate, near-zero-size rect before its first layout.
            return rect.width > 1f && rect.height > 1f;
        }

        /// <summary>
        /// Positions the panel from the live geometry of the vanilla elements, so it stays correct
        /// across resolutions and HUD re-anchoring.
        /// </summary>
        private void Layout()
        {
            if (_hud == null) return;

            RectTransform space = _root.parent as RectTransform;
            // If the parent is not a RectTransform, a width of 1920 is assumed, matching the 1920
            // by 1080 fallback rect used further down.
            float canvasWidth = space != null ? space.rect.width : 1920f;

            bool has = false;
            Rect anchorBar = default;

            // The health, food and guardian power elements together form the group to place beside.
            RectTransform[] candidates = { _hud.m_healthPanel, _hud.m_foodBarRoot, _hud.m_gpRoot };
            foreach (RectTransform c in candidates)
            {
                if (!LocalBounds(c, out Rect r)) continue;
                // On a 1920-wide canvas, any candidate wider than 864 units is left out of the
                // group.
                if (space != null && r.width > canvasWidth * 0.45f) continue;   // skip stray oversized rects
                // The first valid rect starts the group and each later one widens it into the
                // bounding box of all of them.
                anchorBar = has ? Rect.MinMaxRect(
                    Mathf.Min(anchorBar.xMin, r.xMin), Mathf.Min(anchorBar.yMin, r.yMin),
                    Mathf.Max(anchorBar.xMax, r.xMax), Mathf.Max(anchorBar.yMax, r.yMax)) : r;
                has = true;
            }

            float s = Cfg.HudScale.Value;
            // The root is scaled, so the overlap test has to use the panel's scaled size.
            Vector2 size = _panel.sizeDelta * s;

            Vector2 desired;
            if (!has)
            {
                // With no usable vanilla element, the panel goes 320 units right of and 30 units
                // above the bottom-left corner of the canvas space.
                Rect cr = space != null ? space.rect : new Rect(-960f, -540f, 1920f, 1080f);
                desired = new Vector2(cr.xMin + 320f, cr.yMin + 30f);
            }
            else
            {
                // To the right, the panel's bottom lines up with the bottom of the group; above,
                // its left edge lines up with the group's left edge.
                Vector2 rightOfHealth = new Vector2(anchorBar.xMax + Margin, anchorBar.yMin);
                Vector2 aboveHealth = new Vector2(anchorBar.xMin, anchorBar.yMax + Margin);

                switch (Cfg.Placement.Value)
                {
                    case Cfg.HudPlacement.AboveHealth:
                        desired = aboveHealth;
                        break;
                    case Cfg.HudPlacement.RightOfHealth:
                        desired = rightOfHealth;
                        break;
                    default:
                        // Any other placement value tries the right side first and switches to
                        // above the group when that spot is blocked.
                        desired = Blocked(new Rect(rightOfHealth, size))
                                      ? aboveHealth
                                      : rightOfHealth;
                        break;
                }
            }

            // The configured offsets are added after the choice, also in the fallback case, and
            // are not checked by Blocked.
            desired += new Vector2(Cfg.HudOffsetX.Value, Cfg.HudOffsetY.Value);
            _root.localPosition = new Vector3(desired.x, desired.y, 0f);
        }

        /// <summary>True when the candidate panel would overlap the stamina bar or the action bar,
        /// or reach too far towards the middle of the screen.</summary>
        private bool Blocked(Rect candidate)
        {
            // A stamina or action bar that is missing, inactive or still degenerate is skipped by
            // LocalBounds and cannot block the panel.
            RectTransform stamina = _hud.m_staminaBar2Root;
            RectTransform action = _hud.m_actionBarRoot != null ? _hud.m_actionBarRoot.transform as RectTransform : null;

            foreach (RectTransform block in new[] { stamina, action })
            {
                if (!LocalBounds(block, out Rect r)) continue;
                if (r.Overlaps(candidate)) return true;
            }

            // Never meaningfully reach into the right half of the screen.
            RectTransform space = _root.parent as RectTransform;
            // The candidate's right edge has to stay at least 160 units left of the canvas centre
            // line.
            if (space != null && candidate.xMax > space.rect.center.x - 160f) return true;

            return false;
        }

    }
}
