/*
 * These tests run the game through the World helpers and check what MasterAudio plays. Each test
 * first calls StartWithSound, which blocks until the in-game UI has loaded and a music track
 * exists. The test then moves the game on, either by switching ModeController or by dispatching
 * GameSystem messages. It waits with World.Until or a fixed World.Frames count and finally checks
 * CurrentMusic or a group's ActiveVoices.
 */
using Melvezo;
using WaterToss;
using WaterToss.View;
using Xunit;

namespace WaterToss.Tests
{
    public class SoundTests
    {
        /// <summary>Starts the game and waits for its views (the sound view Audioes and the screens) and the title music.</summary>
        static ModeController StartWithSound()
        {
            World.StartGame();
            var loading = GameSystem.FindModule<LoadingController>();
            // The null check on MasterAudio.Instance comes before CurrentMusic, so the polled
            // lambda does not throw while the audio object does not exist yet.
            World.Until(() => loading.IsLoadedInGameUI && MasterAudio.Instance != null && MasterAudio.Instance.CurrentMusic != null);
            return GameSystem.FindModule<ModeController>();
        }

        /// <summary>Runs until the music named plays (a switch fades the old track out over two seconds first).</summary>
        static void MusicBecomes(string music)
        {
            World.Until(() => MasterAudio.Instance.CurrentMusic == music);
            Assert.Equal(music, MasterAudio.Instance.CurrentMusic);
        }

        [Fact]
        public void Music_follows_the_mode_from_title_to_map_to_stage()
        {
            var mode = StartWithSound();
            // StartWithSound already waited for a non-null track, so the title music must be
            // playing at this point.
            Assert.Equal("BGM_Title", MasterAudio.Instance.CurrentMusic);

            World.UntilMap();
            MusicBecomes("BGM_Map");

            mode.Switch(ModeController.State.Game);
            // The stage track comes from the StageStarted mode field, so here Pinball gives
            // BGM_Pinball.
            GameSystem.Dispatch(new WaterTossController.StageStarted { mode = WaterTank.SimulationType.Pinball });
            MusicBecomes("BGM_Pinball");
        }

        [Fact]
        public void Time_warning_switches_the_music_and_nested_pauses_hold_it_until_the_last_resume()
        {
            var mode = StartWithSound();
            World.UntilMap();
            mode.Switch(ModeController.State.Game);
            GameSystem.Dispatch(new WaterTossController.StageStarted { mode = WaterTank.SimulationType.Pinball });
            MusicBecomes("BGM_Pinball");

            GameSystem.Dispatch(new StageInfo.TimeWarning());
            MusicBecomes("BGM_TimeWarning");
            // The group is kept so that its voice count can be read after each pause step.
            var group = MasterAudio.GrabGroup("BGM_TimeWarning");

            GameSystem.Dispatch(new UIController.OpenedPauseWindow());
            // With the pause window and the time expansion both open, the music has two holds on
            // it.
            GameSystem.Dispatch(new StageInfo.TimeExpandingStarted());
            World.Frames(2);
            Assert.Equal(0, group.ActiveVoices);

            // Closing the pause window removes only one hold, so the time-warning voice must stay
            // stopped.
            GameSystem.Dispatch(new UIController.ClosedPauseWindow());
            World.Frames(2);
            Assert.Equal(0, group.ActiveVoices);

            // This is the last hold, so one voice resumes.
            GameSystem.Dispatch(new StageInfo.TimeExpandingFinished());
            World.Frames(2);
            Assert.Equal(1, group.ActiveVoices);
        }

        [Fact]
        public void Muted_music_stays_silent_through_mode_changes_until_unmuted()
        {
            StartWithSound();
            // What the settings' BGM checkbox does when it is cleared.
            foreach (var group in MasterAudio.Instance.GetComponentsInChildren<MasterAudioGroup>())
                if (group.name.Contains("BGM")) MasterAudio.MuteGroup(group.name);

            World.UntilMap();
            // These extra frames give the map music time to start if muting did not hold.
            World.Frames(300);
            Assert.Null(MasterAudio.Instance.CurrentMusic);
            Assert.Equal(0, MasterAudio.GrabGroup("BGM_Map").ActiveVoices);

            // Unmuting only the map group is enough to bring its track back.
            MasterAudio.UnmuteGroup("BGM_Map");
            MusicBecomes("BGM_Map");
        }
    }
}
