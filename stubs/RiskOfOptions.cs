// Stand-in for Risk of Options, the settings menu mod, which no registry serves: the page keeps the mod's
// description, icon and options, and an option sets its config entry within its bounds.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        // The mod's page.
        public static string Description { get; private set; }
        public static Sprite Icon { get; private set; }
        public static List<BaseOption> Options { get; } = new List<BaseOption>();

        public static void SetModDescription(string description) => Description = description;

        public static void SetModIcon(Sprite iconSprite) => Icon = iconSprite;

        public static void AddOption(BaseOption option) => Options.Add(option);
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class IntFieldConfig
    {
        public int Min = int.MinValue;
        public int Max = int.MaxValue;
    }

    public class IntSliderConfig
    {
        public int min;
        public int max = 100;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption
    {
        public abstract ConfigEntryBase Entry { get; }

        public string Name => Entry.Definition.Key;

        // What the player enters, within the option's bounds.
        public abstract void SetValue(string value);

        public abstract string Range { get; }
    }

    public class CheckBoxOption : BaseOption
    {
        private readonly ConfigEntry<bool> entry;

        public CheckBoxOption(ConfigEntry<bool> configEntry)
        {
            entry = configEntry;
        }

        public override ConfigEntryBase Entry => entry;

        public override void SetValue(string value) => entry.Value = bool.Parse(value);

        public override string Range => "on/off";
    }

    public class IntFieldOption : BaseOption
    {
        private readonly ConfigEntry<int> entry;
        private readonly IntFieldConfig config;

        public IntFieldOption(ConfigEntry<int> configEntry, IntFieldConfig config)
        {
            entry = configEntry;
            this.config = config;
        }

        public override ConfigEntryBase Entry => entry;

        public override void SetValue(string value) => entry.Value = Math.Max(config.Min, Math.Min(config.Max, int.Parse(value)));

        public override string Range => $"{config.Min}..{config.Max}";
    }

    public class IntSliderOption : BaseOption
    {
        private readonly ConfigEntry<int> entry;
        private readonly IntSliderConfig config;

        public IntSliderOption(ConfigEntry<int> configEntry, IntSliderConfig config)
        {
            entry = configEntry;
            this.config = config;
        }

        public override ConfigEntryBase Entry => entry;

        public override void SetValue(string value) => entry.Value = Math.Max(config.min, Math.Min(config.max, int.Parse(value)));

        public override string Range => $"{config.min}..{config.max}";
    }
}
