// Stand-in for the Sandswept mod: the item and the fields that the plug-in's data files name.
using System;
using System.Collections.Generic;

namespace Sandswept.Items
{
    public abstract class ItemBase<T> where T : ItemBase<T>
    {
        protected ItemBase() { instance = (T)this; }

        /// <summary>The item's live object, set when the item is created.</summary>
        public static T instance { get; private set; }
    }
}

namespace Sandswept.Items.Reds
{
    public sealed class TornFeather : ItemBase<TornFeather>
    {
        public static float baseMovementSpeedGain = 0.25f;
        public static float stackMovementSpeedGain = 0.125f;

        /// <summary>The name of the key the item is bound to, a setting the player can change.</summary>
        public static string featherKey = "F";

        public Dictionary<string, Func<string>> LangReplacements { get; } = new Dictionary<string, Func<string>>
        {
            { "%FEATHERKEY%", delegate { return featherKey; } }
        };
    }
}

namespace Sandswept.Equipment
{
    public static class GalvanicCellShield
    {
        /// <summary>The shield's share of maximum health.</summary>
        public static float shieldFraction = 0.125f;
        public static int durationSeconds = 6;
    }
}
