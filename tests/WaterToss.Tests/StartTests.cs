/*
 * These tests check the start-up sequence. They confirm that the listed modules are registered,
 * that the excluded ones are not, and that loading ends with the Map layer visible.
 */
using System;
using System.Linq;
using Melvezo;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// The program's start: WaterTossExecution on the boot view, as the player runs it.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// This calls the generic GameSystem.FindModule&lt;T&gt; for a Type known only at run time.
        /// It builds the method through reflection and invokes it with a null target because the
        /// method is static. A non-null result counts as registered.
        /// </summary>
        static bool Registered(Type module)
        {
            return typeof(GameSystem).GetMethod("FindModule").MakeGenericMethod(module).Invoke(null, null) != null;
        }

        [Fact]
        public void The_start_registers_the_modules_of_its_build_and_the_map_shows_after_loading()
        {
            World.StartGame();

            var registered = new[] {
                typeof(DPCModule), typeof(SceneLoadModule), typeof(InputModule),
                typeof(DLCModule), typeof(WebModule), typeof(HttpModule), typeof(FBController), typeof(TwitterController),
                typeof(LoginController), typeof(ParseController), typeof(SyncController), typeof(IAPController),
                typeof(LocalPushController), typeof(SNSController),
                typeof(WELVIVIKController), typeof(GAController), typeof(OmniataController), typeof(AdjustController),
                typeof(StorageController), typeof(ModeController), typeof(BackgroundController), typeof(LoadingController),
                typeof(AudioController), typeof(WaterTossRenderer), typeof(WaterTossController), typeof(IdleMessageController),
                typeof(AchievementController), typeof(ReviewEventController), typeof(DelayedRequestController),
                typeof(TutorialController), typeof(LanguageController), typeof(PushNotificationController),
                typeof(FpsModule), typeof(SystemMessageController), typeof(TransitionController), typeof(GameStartUIController),
                typeof(NanaUIController), typeof(StagePresentation), typeof(DebugUIController) };
            // Only the names of the missing modules are gathered, so a failure reports all of them
            // at once rather than stopping at the first.
            Assert.Empty(registered.Where(t => !Registered(t)).Select(t => t.Name));
            // The US build runs no iOS, portal (SEA) or per-developer modules.
            Assert.False(Registered(typeof(GameCenterController)));
            Assert.False(Registered(typeof(WelsaRaController)));
            Assert.False(Registered(typeof(AppsFlyerController)));
            Assert.False(Registered(typeof(SelvirenDevController)));

            // The Map layer is checked only after UntilMap returns, that is, once loading has
            // finished.
            World.UntilMap();
            Assert.True(UIELayerManager.GetVisible("Map"));
        }
    }
}
