/*
 * Checks the game model after a real boot on a save folder made for each test: the startup
 * configuration and city table, progress and options surviving a restart, a stored language
 * choice, a save that stops being written after a kick, hearts coming back from the saved clock,
 * collection drops and stage records. StartModel empties the model parts that would otherwise
 * carry an earlier test's progress, so calling it twice on one folder acts as quitting and
 * relaunching. SaveAll writes every storage file before a test reads or edits one. Tests that
 * depend on random drops fix UnityEngine.Random.seed through SeedRolling, so the code under test
 * draws a known first roll.
 */
using System;
using System.IO;
using System.Linq;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Boots the game (WaterTossExecution: config assets, LocaleConfig, Model.Initialize, modules)
        /// on the given save folder, with the model emptied as in a fresh process and the server
        /// stand-in holding no progress of earlier tests. Another locale is set up the way a build for
        /// it starts: LocaleConfig and Model initialized again.
        /// </summary>
        static void StartModel(string data, string locale = "US")
        {
            Parse.CloudFunctions.Reset();
            Model.GameInfo.Clear();
            Model.StageInfo = new StageInfo();   // no stage of an earlier game (a pinball clear sets no record)
            World.StartGame(data);
            // US is the locale the boot itself uses, so nothing more is needed; any other locale
            // must rebuild the model afterwards.
            if (locale == "US")
                return;
            GameSystem.Config.Set("Locale", locale);
            LocaleConfig.Initialize();
            // Localization is switched off and the city table and GameInfo are emptied before
            // Model.Initialize, so the rebuild starts from nothing; with no language stored yet, a
            // TW start therefore ends with an empty city table, as the language test checks.
            Model.Localization.Active = false;
            Model.Data.cityTable.Clear();
            Model.GameInfo.Clear();
            Model.Initialize();
        }

        static void SaveAll()
        {
            // saveNow makes the write finish inside the dispatch; the tests read the files right
            // after these calls without waiting any frames.
            GameSystem.Dispatch(new StorageController.RequestSave { saveNow = true });
            GameSystem.Dispatch(new StorageController.RequestIAPSave());
            GameSystem.Dispatch(new StorageController.RequestLanguageSave());
            GameSystem.Dispatch(new StorageController.RequestCalsariaBindingSave());
        }

        [Fact]
        public void Game_start_loads_the_US_retail_configuration_and_the_table()
        {
            StartModel(World.NewDataFolder());

            Assert.Equal("Retail", GameSystem.Config["Variant"]);
            Assert.True(LocaleConfig.IsUSLocale);
            Assert.Equal("US", LocaleConfig.Locale);
            Assert.Equal(LocaleConfig.LanguageType.EN, LocaleConfig.CurrentLanguageType);
            Assert.False(GameSystem.Config.GetBool("DebugMenu"));
            Assert.Equal(20, Model.Data.cityTable.Count);
            Assert.Equal("7A000301", Model.Data.FindCity(1).name);
        }

        [Fact]
        public void A_second_start_reads_back_what_the_first_saved()
        {
            string data = World.NewDataFolder();
            StartModel(data);
            Model.GameInfo.SetupStage(1);
            bool first, record;
            // Clearing stage 1 in 30 seconds with 3 stars should leave stage 2 as the next stage
            // once the save is read back.
            Model.GameInfo.SetStageClear(1, 30f, 3, out first, out record);
            Model.OptionInfo.Bgm = false;
            SaveAll();
            foreach (var file in new[] { "WaterTossStorage.json", "WaterTossIAPStorage.json", "WaterTossLanguageStorage.json", "WaterTossRestoreStorage.json" })
                Assert.True(File.Exists(Path.Combine(data, file)), file);

            // Bgm is set back to true before the restart, so a false after it can only have come
            // from the saved file.
            Model.OptionInfo.Bgm = true;
            StartModel(data);

            Assert.Equal(2, Model.GameInfo.NextStage);
            Assert.Equal(30f, Model.GameInfo.DictReadOnlyClearRecordInfo[1].time);
            Assert.Equal(3, Model.GameInfo.DictReadOnlyClearRecordInfo[1].star);
            Assert.False(Model.OptionInfo.Bgm);
        }

        [Fact]
        public void Choosing_a_language_is_stored_and_loads_the_game_at_the_next_start()
        {
            string data = World.NewDataFolder();
            StartModel(data, "TW");
            Assert.Empty(Model.Data.cityTable);

            // Choosing a language loads the tables at once, without a restart; the second TW start
            // then shows the choice was written and is read at boot.
            GameSystem.Dispatch(new GameStartUIController.LanguageSelected { language = LocaleConfig.LanguageType.EN });

            Assert.True(Model.Localization.Active);
            Assert.Equal(20, Model.Data.cityTable.Count);
            Assert.Equal("DE7C3C15", Model.Localization.Format(3732683797u));
            StartModel(data, "TW");
            Assert.True(Model.Localization.Active);
            Assert.Equal(20, Model.Data.cityTable.Count);
        }

        [Fact]
        public void A_kicked_players_save_is_locked_after_the_last_save()
        {
            string data = World.NewDataFolder();
            StartModel(data);
            bool kicked = false;
            GameSystem.s_instance.RegisterHandler<ParseController.ServiceErrorKicked>(m => kicked = true, "ServiceErrorKicked", HandlerPriority.Initial);
            Model.OptionInfo.Bgm = true;
            // A nonzero service error makes the next cloud call fail; the test only waits for the
            // kicked message that follows.
            Parse.CloudFunctions.ServiceError = -110;

            Cloud.IsOnline.CallAsync();
            World.Until(() => kicked);
            Parse.CloudFunctions.ServiceError = 0;
            string file = Path.Combine(data, "WaterTossStorage.json");
            // The file read after the kick holds BGM true; after that, a forced save with BGM
            // false must leave it unchanged.
            Assert.Contains("\"BGM\": true", File.ReadAllText(file));

            Model.OptionInfo.Bgm = false;
            GameSystem.Dispatch(new StorageController.RequestSave { saveNow = true });
            Assert.Contains("\"BGM\": true", File.ReadAllText(file));
        }

        [Fact]
        public void Hearts_come_back_one_per_full_fifteen_minutes_up_to_five()
        {
            string data = World.NewDataFolder();
            StartModel(data);
            Model.GameInfo.UpdateHeartCount();
            Assert.Equal(5, Model.GameInfo.Heart);
            for (int i = 0; i < 3; i++) Assert.True(Model.GameInfo.SpendHeart());
            SaveAll();

            // The saved clock is moved back 40 minutes: two hearts are due, 10 minutes count on.
            string file = Path.Combine(data, "WaterTossStorage.json");
            string text = File.ReadAllText(file);
            // LastPlayTime is stored as its ToBinary number, so the test finds that exact number
            // in the JSON and swaps in an earlier time; the swap is always made on the text read
            // before any restart, which still holds two hearts.
            string saved = Model.GameInfo.LastPlayTime.ToBinary().ToString();
            File.WriteAllText(file, text.Replace(saved, DateTime.UtcNow.AddMinutes(-40).ToBinary().ToString()));
            StartModel(data);
            Model.GameInfo.UpdateHeartCount();

            // Worked through: 40 minutes is two full 15-minute periods, so 2 hearts become 4 and
            // 10 of the next 15 minutes have passed, leaving 5; the range allows for the time the
            // test itself takes.
            Assert.Equal(4, Model.GameInfo.Heart);
            Assert.InRange(Model.GameInfo.TimeToNextHeart.TotalMinutes, 4.9, 5.0);
            // Updating again at once adds nothing: the carried 10 minutes are kept, not counted a
            // second time.
            Model.GameInfo.UpdateHeartCount();
            Assert.Equal(4, Model.GameInfo.Heart);

            // Hearts fill up with 65 minutes left over: the next one spent waits 15 minutes from now.
            File.WriteAllText(file, text.Replace(saved, DateTime.UtcNow.AddMinutes(-110).ToBinary().ToString()));
            // From the saved 2 hearts, three periods (45 minutes) reach the cap of 5, and 110 − 45
            // = 65 minutes are dropped rather than banked.
            StartModel(data);
            Assert.True(Model.GameInfo.SpendHeart());
            Assert.InRange(Model.GameInfo.TimeToNextHeart.TotalMinutes, 14.9, 15.0);
        }

        /// <summary>
        /// Tries seeds 1, 2, 3 and so on, drawing one Range(0, 100) roll for each, and returns the
        /// first seed whose roll satisfies wanted; it does not end if no seed qualifies. Reseeding
        /// with the result makes the code under test draw the same roll first, provided its first
        /// draw is the same call.
        /// </summary>
        static int SeedRolling(Func<float, bool> wanted)
        {
            for (int seed = 1; ; seed++)
            {
                UnityEngine.Random.seed = seed;
                if (wanted(UnityEngine.Random.Range(0f, 100f))) return seed;
            }
        }

        [Fact]
        public void A_completed_collection_set_raises_the_chance_of_a_collection_reward()
        {
            StartModel(World.NewDataFolder());
            Model.GameInfo.AddOrUpdate(2, new GameInfo.CollectionInfo(1));
            float buff = BuffEffectBuffer.g_BuffEffectBuffer.CollectionDropProbabilityValue;
            // The seed's roll must land above 37 + 4 × buff, the chance with the current buff, but
            // no more than four set bonuses above it, so it misses now and hits once one more set
            // is complete.
            float total = 37f + 4 * buff;
            int seed = SeedRolling(roll => roll > total && roll <= total + 4 * BuffEffect.CollectionDropProbabilityValue);

            UnityEngine.Random.seed = seed;
            Assert.Null(CollectionPicker.GetStageRandomCollection(15));

            // Owning collections 1 and 3 beside 2 completes a set, which raises the buffer by
            // exactly one BuffEffect value, as the next assert checks.
            Model.GameInfo.AddOrUpdate(1, new GameInfo.CollectionInfo(1));
            Model.GameInfo.AddOrUpdate(3, new GameInfo.CollectionInfo(1));
            Assert.Equal(buff + BuffEffect.CollectionDropProbabilityValue, BuffEffectBuffer.g_BuffEffectBuffer.CollectionDropProbabilityValue);
            UnityEngine.Random.seed = seed;
            Assert.NotNull(CollectionPicker.GetStageRandomCollection(15));
        }

        [Fact]
        public void Collections_are_picked_by_stage_range_then_by_rolled_grade()
        {
            StartModel(World.NewDataFolder());

            // With no collections owned, stage 15's pick is collection 2; once it is owned, a roll
            // of 20 or less yields a grade-1 collection whose stage range contains 15.
            Assert.Equal(2, CollectionPicker.GetStageRandomCollection(15).id);
            Model.GameInfo.AddOrUpdate(2, new GameInfo.CollectionInfo(1));
            UnityEngine.Random.seed = SeedRolling(roll => roll <= 20f);
            var picked = CollectionPicker.GetStageRandomCollection(15);
            Assert.Equal(1, picked.dropLevel);
            Assert.InRange(15, picked.dropStageBegin, picked.dropStageEnd);
            Assert.Equal(6, CollectionPicker.GetRandomVoucherCollection(4).id);
        }

        [Fact]
        public void Stage_record_keeps_the_best_time_and_stars_and_a_first_clear_refunds_a_heart()
        {
            StartModel(World.NewDataFolder());
            Model.GameInfo.UpdateHeartCount();
            // One heart is spent so the first clear's refund shows as 4 going back to 5.
            Model.GameInfo.SpendHeart();
            bool first, record;

            Model.GameInfo.SetupStage(1);
            Model.GameInfo.SetStageClear(1, 40f, 2, out first, out record);
            Assert.True(first && record);
            Assert.Equal(5, Model.GameInfo.Heart);
            Model.GameInfo.SetupStage(1);
            // A faster time with fewer stars still counts as a record.
            Model.GameInfo.SetStageClear(1, 30f, 1, out first, out record);
            Assert.False(first);
            Assert.True(record);
            Model.GameInfo.SetupStage(1);
            // A slower time with more stars is no record, yet the stored best ends as 30 seconds
            // with 3 stars: time and stars are each kept at their best separately.
            Model.GameInfo.SetStageClear(1, 50f, 3, out first, out record);
            Assert.False(record);

            var best = Model.GameInfo.DictReadOnlyClearRecordInfo[1];
            Assert.Equal(30f, best.time);
            Assert.Equal(3, best.star);
            Assert.Equal(2, Model.GameInfo.NextStage);
        }
    }
}
