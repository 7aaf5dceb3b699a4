/*
 * Holds the single active day effect and turns it into game modifiers and display text. A lazily
 * created shared instance stores one DayEffectType, set through Set, and each bonus getter returns
 * its constant only when its kind is active and zero or false otherwise, so at most one bonus
 * applies at a time. GetTitle and GetDescription map the kind to localized strings, and the
 * no-effect description depends on a login query.
 */
using Melvezo;

namespace WaterToss
{
	public class DayEffect
    {
        #region keys
        /// <summary>
        /// Bonus values returned by the getters below while their effect is active.
        /// </summary>
        private const int ThreeStarTimeReduced_time = 1;
        private const float GoldIncreased_percent = 5f;
        private const float CollectionDroprateIncreased_modif = 2f;
        private const float CollectionDroprateIncreased_modif_second = 1;
        #endregion

        private static DayEffect instance;

        private DayEffectType kind;

        /// <summary>
        /// Starts with no effect; the constructor is public, so instances other than Instance can
        /// exist, each with its own kind.
        /// </summary>
        public DayEffect()
        {
            this.kind = DayEffectType.None;
        }

        public DayEffectType Kind
        {
            get
            {
                return this.kind;
            }
            private set
            {
                this.kind = value;
            }
        }

        public static DayEffect Instance
        {
            get
            {
                // Created on first access and reused afterwards.
                if (DayEffect.instance == null)
                {
                    DayEffect.instance = new DayEffect();
                }

                return DayEffect.instance;
            }
        }

        public int ReduceThreeStarTime
        {
            get
            {
                if (this.kind == DayEffectType.ThreeStarTimeReduced)
                {
                    return ThreeStarTimeReduced_time;
                }

                return 0;
            }
        }

        public bool IsPinballOpen
        {
            get
            {
                return (this.kind == DayEffectType.PinballStageOpen);
            }
        }

        public float GoldIncreasePercent
        {
            get
            {
                if (this.kind == DayEffectType.GoldIncreased)
                {
                    return GoldIncreased_percent;
                }

                return 0f;
            }
        }

        public void Set(DayEffectType type)
        {
            this.kind = type;
        }

        /// <summary>
        /// Only the collection effect pays out: rarity 3 returns 2, rarity 4 returns 1, and every
        /// other rarity, as well as any other active kind, returns 0.
        /// </summary>
        public float GetCollectionIncrease(int rarity)
        {
            if (this.kind != DayEffectType.CollectionDroprateIncreased)
            {
                return 0f;
            }

            if (rarity == 3)
            {
                return CollectionDroprateIncreased_modif;
            }
            else if (rarity == 4)
            {
                return CollectionDroprateIncreased_modif_second;
            }

            return 0f;
        }

        public string GetTitle()
        {
            switch (this.kind)
            {
                case DayEffectType.ThreeStarTimeReduced:
                    return Model.Localization.Format(1443284643U);
                case DayEffectType.PinballStageOpen:
                    return Model.Localization.Format(1834419041U);
                case DayEffectType.GoldIncreased:
                    return Model.Localization.Format(2573322721U);
                case DayEffectType.CollectionDroprateIncreased:
                    return Model.Localization.Format(1773466894U);
                default:
                    // With no matching kind, including None, the title is empty.
                    return string.Empty;
            }
        }

        public string GetDescription()
        {
            switch (this.kind)
            {
                case DayEffectType.ThreeStarTimeReduced:
                    return Model.Localization.Format(1361792016U);
                case DayEffectType.PinballStageOpen:
                    return Model.Localization.Format(1065215332U);
                case DayEffectType.GoldIncreased:
                    return Model.Localization.Format(2554011126U);
                case DayEffectType.CollectionDroprateIncreased:
                    return Model.Localization.Format(2605246560U);
                default:
                    {
                        // With no effect active, the text depends on login: the second string is
                        // used only when the login query is answered and reports a logged-in player.
                        LoginController.QueryLoggedIn query = new LoginController.QueryLoggedIn();
                        GameSystem.Dispatch(query);
                        if (!query.Success || !query.IsLoggedIn)
                        {
                            return Model.Localization.Format(923425052U);
                        }

                        return Model.Localization.Format(2332979802U);
                    }
            }
        }

        public string GetSpriteName()
        {
            // The kind is passed as it is, including None, so the sprite choice is left to
            // ResInfo.
            return Model.ResInfo.GetSpriteName(this.kind);
        }
    }
}
