/*
 * Drives the app through four modes (Initializing, Title, Map and Game) as a state machine, and on
 * each transition shows or hides UI layers and sets the screen sleep timeout. The machine starts
 * in Initializing; the InitialExecution.Started event turns sleep off and moves to Title. Leaving
 * Title schedules a request, 30 seconds later, to return the sleep timeout to the system setting.
 * Game turns sleep off on entry and restores the system setting on exit.
 */
using Melvezo;
using PathologicalGames;

[FSMInput(typeof(InputModule.RequestSetSleepTimeout), HandlerPriority.Early)]
[FSMInput(typeof(InitialExecution.Started))]
public class ModeController : FSMModule
{
    public enum State
    {
        Initializing,
        Title,
        Map,
        Game
    }

    public override System.Enum initialState { get { return State.Initializing; } }

    /// <summary>
    /// Only a different state triggers SwitchTo, so asking for the current state causes no
    /// transition.
    /// </summary>
    public void Switch(ModeController.State newState)
    {
        if ((ModeController.State)this.state != newState)
        {
            SwitchTo(newState);
        }
    }

    [FSMHandler(State.Initializing)]
    public void Initializing(InitialExecution.Started ev)
    {
        UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;

        SwitchTo(ModeController.State.Title);
    }

    [FSMHandler(State.Title)]
    public void Title(Melvezo.FSM.Entered ev)
    {
        // Hides every layer first, so only the four layers named next are visible on the title
        // screen.
        UIELayerManager.SetAllVisible(false, false);
        UIELayerManager.SetVisible("DebugUI", true);
        UIELayerManager.SetVisible("GameStartUI", true);
        UIELayerManager.SetVisible("SystemMessage", true);
        UIELayerManager.SetVisible("Transition", true);

        var pools = PoolManager.Pools;
        // Sets the idle timeout of the pool named "All" to 120 seconds.
        pools["All"].IdleTimeout = 120f;
    }

    [FSMHandler(State.Title)]
    public void Title(Melvezo.FSM.Leaving ev)
    {
        UIELayerManager.SetVisible("GameStartUI", false);

        // タイトルに戻ってきたら、すぐにスクリーンが暗くなるのもアレなので、
        // サウンドを止めるにあたってしばらく待つ。
        Melvezo.InputModule.RequestSetSleepTimeout rssEv = new Melvezo.InputModule.RequestSetSleepTimeout();
        rssEv.value = UnityEngine.SleepTimeout.SystemSetting;
        // The request is dispatched after a 30-second delay, not applied at once.
        Melvezo.GameSystem.ReserveDispatch(30f, rssEv, null, null);
    }

    [FSMHandler(State.Map)]
    public void Map(Melvezo.FSM.Entered ev)
    {
        UIELayerManager.SetVisible("Map", true);
    }

    [FSMHandler(State.Map)]
    public void Map(Melvezo.FSM.Leaving ev)
    {
        UIELayerManager.SetVisible("Map", false);
    }

    [FSMHandler(State.Game)]
    public void Game(Melvezo.FSM.Entered ev)
    {
        UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;

        UIELayerManager.SetVisible("UI", true);
        UIELayerManager.SetVisible("TutorialUI", true);
    }

    [FSMHandler(State.Game)]
    public void Game(Melvezo.FSM.Leaving ev)
    {
        UIELayerManager.SetVisible("UI", false);
        UIELayerManager.SetVisible("TutorialUI", false);

        // -2 is the value of SleepTimeout.SystemSetting, so the device setting applies again after
        // a game.
        UnityEngine.Screen.sleepTimeout = -2;
    }

    /// <summary>
    /// While in Game, a sleep-timeout request is not applied here; the handler ignores ev.value and
    /// only returns true.
    /// </summary>
    [FSMHandler(State.Game)]
    public bool Game(Melvezo.InputModule.RequestSetSleepTimeout ev)
    {
        // UIの演出的に、ステート遷移中はスクリーンを暗くしないようにする。
        return true;
    }
}
