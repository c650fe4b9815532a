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
    /// <summary>
    /// One page serves every caller in this stub, whereas Risk of Options keeps a separate page per
    /// mod, found from the calling assembly or a GUID it is given.
    /// </summary>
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

    // An option of a whole number between two bounds.
    public abstract class IntOption : BaseOption
    {
        private readonly ConfigEntry<int> entry;
        private readonly int min;
        private readonly int max;

        protected IntOption(ConfigEntry<int> configEntry, int min, int max)
        {
            entry = configEntry;
            this.min = min;
            this.max = max;
        }

        public override ConfigEntryBase Entry => entry;

        public override void SetValue(string value) => entry.Value = Math.Max(min, Math.Min(max, int.Parse(value)));

        public override string Range => $"{min}..{max}";
    }

    public class IntFieldOption : IntOption
    {
        public IntFieldOption(ConfigEntry<int> configEntry, IntFieldConfig config) : base(configEntry, config.Min, config.Max)
        {
        }
    }

    public class IntSliderOption : IntOption
    {
        public IntSliderOption(ConfigEntry<int> configEntry, IntSliderConfig config) : base(configEntry, config.min, config.max)
        {
        }
    }
}
