using System;
using System.Collections.Generic;
using System.Linq;

using ProperSave;
using ProperSave.Data;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProperSaveMultiSave
{
    // What a save holds, shown beside the list of saves: the run, warnings, and each player's things.
    internal class DetailsPanel
    {
        // Text sizes of titles, lines and the counts beside icons.
        private const float TITLE_SIZE = 24f;
        /// <summary>
        /// A one-line row of this size is 19 × 1.35 + 4 = 29.65 tall.
        /// </summary>
        private const float TEXT_SIZE = 19f;
        private const float COUNT_SIZE = 16f;

        // Height of a line of text for each point of its size.
        private const float LINE_HEIGHT = 1.35f;

        // Room around the rows, and between the parts of the details.
        private const float PADDING = 12f;
        private const float GAP = 10f;

        // Icons: their size, the room each takes with its count, and how many fit in a row.
        private const float ICON_SIZE = 40f;
        /// <summary>
        /// 40 for the icon, 2 for the space after it and 26 for its count. Eight icons reach from
        /// 12 to 12 + 8 × 68 = 556.
        /// </summary>
        private const float ICON_STEP = 68f;
        private const int ICONS_PER_ROW = 8;

        // The visible part of the details.
        private readonly RectTransform area;

        // The rows, moved up and down inside the area when scrolled.
        private readonly RectTransform content;

        // The font of the game's texts, or null to keep the default one.
        private readonly TMP_FontAsset font;

        // How tall the rows are together, and how far down they are scrolled.
        private float height;
        /// <summary>
        /// 0 at the top, and it grows as the rows move up.
        /// </summary>
        private float scroll;

        // Makes the details inside an area of the popup, empty at first.
        public DetailsPanel(RectTransform area, TMP_FontAsset font)
        {
            this.area = area;
            this.font = font;
            // Anchored across the top with its pivot on top, so anchoredPosition.y is the scroll
            // and sizeDelta.y is the full height of the rows.
            content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            content.SetParent(area, false);
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = new Vector2(1, 1);
            content.pivot = new Vector2(0.5f, 1);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;
        }

        // Shows what a save holds, or nothing for no save.
        public void Show(SaveFileMetadata save)
        {
            Clear();
            // A save without a header leaves the panel empty.
            if (save?.Header == null)
            {
                return;
            }

            ShowRun(save);
        }

        // Removes every row and goes back to the top.
        public void Clear()
        {
            foreach (Transform child in content)
            {
                // Destroy takes effect at the end of the frame, so the loop over the children is
                // not disturbed. The height goes back to 0 at once, so new rows start at the top.
                UnityEngine.Object.Destroy(child.gameObject);
            }
            height = 0f;
            scroll = 0f;
            content.sizeDelta = Vector2.zero;
            content.anchoredPosition = Vector2.zero;
        }

        // Moves the rows up (a positive delta) or down, no further than their ends.
        public void Scroll(float delta)
        {
            // 500 of rows in a 300 area scroll from 0 to 200. Rows shorter than the area do not
            // scroll at all.
            float bottom = Math.Max(0f, height - area.rect.height);
            scroll = Math.Min(Math.Max(scroll + delta, 0f), bottom);
            content.anchoredPosition = new Vector2(0, scroll);
        }

        // The rows of a save: its header, warnings, the run and each player.
        private void ShowRun(SaveFileMetadata save)
        {
            SaveFileHeader header = save.Header;
            SaveInfo info = SaveLibrary.GetInfo(save);
            SaveContents contents = SaveContents.Of(save);

            AddText($"<color={SavePopup.NOTE}><b>{Format.SaveName(save)}</b></color>", TITLE_SIZE);
            AddText($"{Format.SceneName(header.SceneName)}   {Label("Stage")}{header.StageClearCount + 1}   {Label("Time")}{Format.RunTime(header.Time)}", TEXT_SIZE);
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(header.Difficulty);
            string difficultyName = difficulty != null ? Language.GetString(difficulty.nameToken) : "?";
            AddText($"{Label("Difficulty")}{difficultyName}   {Label("Saved")}{Format.Date(header.SaveDate)}", TEXT_SIZE);

            if (header.ContentHash != ProperSavePlugin.ContentHash)
            {
                AddText(Warning("Made with other game content or mods: it may not load right"), TEXT_SIZE);
            }
            if (!ProperSaveHooks.FitsLobby(save))
            {
                AddText(Warning("Does not fit this lobby: its game mode is another"), TEXT_SIZE);
            }
            if (contents == null)
            {
                AddText(Warning("What this save holds can't be read"), TEXT_SIZE);
            }
            AddGap();

            // The levels: the team's from the save itself when it can be read, else from the info.
            List<string> run = new List<string>();
            // Loops are known only from the save itself, and the team level from the save when it
            // can be read.
            if (contents != null)
            {
                run.Add($"{Label("Loops")}{contents.Loops}");
                run.Add($"{Label("Team level")}{contents.Level}");
            }
            else if (info != null)
            {
                run.Add($"{Label("Team level")}{info.Level}");
            }
            if (info != null)
            {
                // Floored: 7.9 shows as 7.
                run.Add($"{Label("Monster level")}{(int)Math.Floor(info.MonsterLevel)}");
            }
            if (run.Count > 0)
            {
                AddText(string.Join("   ", run), TEXT_SIZE);
            }

            if (contents != null)
            {
                string next = Format.SceneName(contents.NextScene);
                // No line when the next scene has no name.
                if (!string.IsNullOrEmpty(next))
                {
                    AddText($"{Label("Next stage")}{next}", TEXT_SIZE);
                }
                if (contents.Artifacts.Count > 0)
                {
                    AddText(Label("Artifacts"), TEXT_SIZE);
                    AddIcons(contents.Artifacts, Icons.SetArtifact);
                }
            }

            // A header without users shows no player sections.
            HeaderUserData[] users = header.Users ?? new HeaderUserData[0];
            for (int i = 0; i < users.Length; i++)
            {
                AddGap();
                // Players are numbered from 1.
                ShowPlayer(save, users[i], i + 1, contents, info);
            }
        }

        // The rows of one player: their name and survivor, money, items, equipment and stats.
        private void ShowPlayer(SaveFileMetadata save, HeaderUserData user, int number, SaveContents contents, SaveInfo info)
        {
            NetworkUserId id = user.UserId.Load();
            string name = PlayerNames.Of(save, user, number);
            AddText($"<color={SavePopup.NOTE}><b>{Format.Possessive(name)} things</b></color>   <color={SavePopup.GREY}>{Format.SurvivorName(user.Body)}</color>", TITLE_SIZE);

            // Without the save's contents, a player shows only what the info kept, or just their
            // title.
            if (contents == null)
            {
                // Only what the info kept of them.
                SaveInfo.PlayerInfo kept = info?.Find(id);
                if (kept != null)
                {
                    AddText($"{Label("Items")}{kept.Items}   {Label("Gold")}${Format.Short(kept.Gold)}", TEXT_SIZE);
                }
                return;
            }

            SaveContents.PlayerContents player = contents.Find(id);
            if (player == null)
            {
                AddText($"<color={SavePopup.GREY}>Nothing of theirs is in the save</color>", TEXT_SIZE);
                return;
            }

            AddText($"{Label("Money")}${Format.Short(player.Money)}   {Label("Void coins")}{player.VoidCoins}   {Label("Lunar coins")}{player.LunarCoins}", TEXT_SIZE);
            AddText($"{Label("Items")}{player.ItemCount}", TEXT_SIZE);
            AddIcons(player.Items, (image, entry) => Icons.SetItem(image, entry.item), entry => "x" + entry.count);
            if (player.Equipment.Count > 0)
            {
                AddText(Label("Equipment"), TEXT_SIZE);
                AddIcons(player.Equipment, Icons.SetEquipment);
            }
            AddText($"{Label("Kills")}{Format.Short(player.Kills)}   {Label("Elite kills")}{Format.Short(player.EliteKills)}   {Label("Purchases")}{Format.Short(player.Purchases)}\n"
                + $"{Label("Damage dealt")}{Format.Short(player.DamageDealt)}   {Label("Damage taken")}{Format.Short(player.DamageTaken)}   {Label("Gold collected")}${Format.Short(player.GoldCollected)}", TEXT_SIZE);
        }

        // A name before a value, in grey.
        private static string Label(string name)
        {
            return $"<color={SavePopup.GREY}>{name}</color> ";
        }

        // A warning, in red.
        private static string Warning(string text)
        {
            return $"<color={SavePopup.WARNING}>{text}</color>";
        }

        // Adds a row of text, as tall as its lines.
        private void AddText(string text, float size)
        {
            // Each "\n" adds a line: the two-line stats row is 2 × 19 × 1.35 + 4 = 55.3 tall.
            int lines = text.Split('\n').Length;
            TextMeshProUGUI label = NewText("Text", text, size);
            label.margin = new Vector4(PADDING, 0, PADDING, 0);
            Place(label.rectTransform, lines * size * LINE_HEIGHT + 4f);
        }

        // Adds rows of icons of things, each with its count beside it when they have one.
        private void AddIcons<T>(List<T> things, Action<Image, T> setIcon, Func<T, string> count = null)
        {
            // An empty list adds no rows, and nine things make two rows of eight and one.
            for (int start = 0; start < things.Count; start += ICONS_PER_ROW)
            {
                RectTransform row = new GameObject("Icons", typeof(RectTransform)).GetComponent<RectTransform>();
                Place(row, ICON_SIZE + 6f);
                int end = Math.Min(start + ICONS_PER_ROW, things.Count);
                for (int i = start; i < end; i++)
                {
                    // The n-th icon of a row starts at 12 + n × 68.
                    float x = PADDING + (i - start) * ICON_STEP;
                    Image image = new GameObject("Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                    Corner(image.rectTransform, row, x, ICON_SIZE);
                    image.preserveAspect = true;
                    image.raycastTarget = false;
                    setIcon(image, things[i]);

                    if (count != null)
                    {
                        TextMeshProUGUI label = NewText("Count", count(things[i]), COUNT_SIZE);
                        // The count starts 2 past the icon and has the 26 left of its step.
                        Corner(label.rectTransform, row, x + ICON_SIZE + 2f, ICON_STEP - ICON_SIZE - 2f);
                    }
                }
            }
        }

        // Puts something at a place of a row from its top left corner, as tall as an icon.
        private static void Corner(RectTransform rect, RectTransform row, float x, float width)
        {
            rect.SetParent(row, false);
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            rect.sizeDelta = new Vector2(width, ICON_SIZE);
            rect.anchoredPosition = new Vector2(x, 0);
        }

        // A text on one line in the game's font, not catching the mouse.
        private TextMeshProUGUI NewText(string name, string text, float size)
        {
            TextMeshProUGUI label = new GameObject(name, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            // With no font, the text keeps TextMesh Pro's default one.
            if (font)
            {
                label.font = font;
            }
            label.fontSize = size;
            label.richText = true;
            label.raycastTarget = false;
            // No wrapping, so a row is exactly as many lines as AddText counts.
            label.enableWordWrapping = false;
            label.alignment = TextAlignmentOptions.Left;
            label.text = text;
            return label;
        }

        // Puts a row under the ones before it.
        private void Place(RectTransform row, float rowHeight)
        {
            row.SetParent(content, false);
            row.anchorMin = new Vector2(0, 1);
            row.anchorMax = new Vector2(1, 1);
            row.pivot = new Vector2(0.5f, 1);
            // Each row goes at the running height, just below the ones before it.
            row.anchoredPosition = new Vector2(0, -height);
            row.sizeDelta = new Vector2(0, rowHeight);
            height += rowHeight;
            content.sizeDelta = new Vector2(0, height);
        }

        // Leaves some room before the next part.
        private void AddGap()
        {
            // A gap is only room: it adds height and no object.
            height += GAP;
            content.sizeDelta = new Vector2(0, height);
        }
    }
}
