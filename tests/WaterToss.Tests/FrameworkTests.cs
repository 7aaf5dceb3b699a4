/*
 * Tests the Melvezo message framework on its own. Each test builds the small scene that View
 * describes, registers small modules declared here, then drives dispatches, requests, chores and
 * module updates and checks what the modules recorded. Recorder logs its Ping handlers so that the
 * order of filtered and general handlers shows. Doubler answers Twice requests through
 * GameSystem.Reply, and Ordered writes into one static list shared by all its instances. Injected
 * declares fields that the framework fills from scene paths and from registered modules. Time
 * moves only through World.Frames, which also runs the module updates.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// A message with no payload; the tests only check which handlers it reaches.
    /// </summary>
    public class Ping : MessageBase {}

    /// <summary>
    /// A request that carries its input in value and its answer in result. Doubler fills result
    /// before replying, so a value of 4 comes back as 8.
    /// </summary>
    public class Twice : RequestBase
    {
        public int value;
        public int result;
    }

    /// <summary>
    /// Logs each Ping handler that runs. Two handlers filter on key "A" at different priorities,
    /// one takes any key, and one takes "stop".
    /// </summary>
    class Recorder : Module
    {
        public readonly List<string> log = new List<string>();

        [Handler("A", HandlerPriority.Late)] void LateA(Ping p) { log.Add("late A"); }
        [Handler("A", HandlerPriority.Early)] void EarlyA(Ping p) { log.Add("early A"); }
        [Handler] void Any(Ping p) { log.Add("any"); }
        /// <summary>
        /// Returning true ends the dispatch: the expected log ends with "stop" and has no "any"
        /// after it.
        /// </summary>
        [Handler("stop")] bool Stop(Ping p) { log.Add("stop"); return true; }
    }

    class Doubler : Module
    {
        /// <summary>
        /// Answers by setting result and passing the same request object to GameSystem.Reply, which
        /// is what reaches the callback given to GameSystem.Request.
        /// </summary>
        [RequestHandler] void Double(Twice request)
        {
            request.result = request.value * 2;
            GameSystem.Reply(request);
        }
    }

    /// <summary>
    /// Each instance appends its name to updates on every Update, so the list shows the order of
    /// updates within a frame. The list is static and outlives a test, so the test clears it before
    /// use.
    /// </summary>
    class Ordered : Module
    {
        public static readonly List<string> updates = new List<string>();
        readonly string name;
        public Ordered(string name) { this.name = name; }
        public override void Update() { updates.Add(name); }
    }

    /// <summary>
    /// SceneInjection takes a path either as separate segments or as one slash-joined string, and
    /// both resolve against the View scene. The doubler field is filled with a Doubler that is
    /// registered after this module.
    /// </summary>
    class Injected : Module
    {
        [SceneInjection("UIRoot", "Title_Panel", "Name_Label")] public Transform label;
        [SceneInjection("UIRoot/Title_Panel/Window")] public GameObject window;
        [Injection(false)] public Doubler doubler;
    }

    public class FrameworkTests
    {
        /// <summary>
        /// Scene description that every test passes to World.StartView; the nested UIRoot lines
        /// give the Window and Name_Label objects that Injected's paths resolve to.
        /// </summary>
        const string View =
            "Main : Melvezo.InitialExecution\n" +
            "UIRoot\n" +
            "UIRoot/Title_Panel\n" +
            "UIRoot/Title_Panel/Window\n" +
            "UIRoot/Title_Panel/Window/Name_Label\n";

        [Fact]
        public void Dispatch_runs_filtered_handlers_by_priority_then_general_ones()
        {
            World.StartView(View);
            var recorder = new Recorder();
            GameSystem.RegisterModule(recorder);

            // Key "A" runs the early and the late filtered handler, then the general one; "B"
            // reaches only the general one; "stop" runs Stop only. That gives exactly five log
            // entries.
            GameSystem.Dispatch(new Ping(), "A");
            GameSystem.Dispatch(new Ping(), "B");
            GameSystem.Dispatch(new Ping(), "stop");

            Assert.Equal(new[] { "early A", "late A", "any", "any", "stop" }, recorder.log);
        }

        [Fact]
        public void Unregistered_module_receives_no_more_messages()
        {
            World.StartView(View);
            var recorder = new Recorder();
            GameSystem.RegisterModule(recorder);
            // Unregistering right after registering must drop every handler the attributes set up,
            // so the later dispatch leaves the log empty.
            GameSystem.UnregisterModule(recorder);

            GameSystem.Dispatch(new Ping(), "A");

            Assert.Empty(recorder.log);
        }

        [Fact]
        public void Request_is_answered_through_its_reply_handler()
        {
            World.StartView(View);
            GameSystem.RegisterModule(new Doubler());
            int answer = 0;

            // Request returns true when a handler took the request. Doubler replies inside the
            // call, so answer already holds 8 when Request returns.
            bool handled = GameSystem.Request(new Twice { value = 4 }, r => answer = r.result);

            Assert.True(handled);
            Assert.Equal(8, answer);
        }

        [Fact]
        public void Request_nobody_takes_returns_false_and_leaves_no_reply_handler()
        {
            World.StartView(View);
            int replies = 0;
            var request = new Twice { value = 1 };

            // With no module to take it, Request returns false. The later Reply on the same object
            // calls nothing, which shows the callback was not kept.
            Assert.False(GameSystem.Request(request, r => replies++));
            GameSystem.Reply(request);

            Assert.Equal(0, replies);
        }

        /// <summary>
        /// Chore body: the first yield waits for a Ping dispatched with key "go", and the second
        /// waits for one second of game time.
        /// </summary>
        static IEnumerator WaitThenSleep(List<string> log)
        {
            yield return WaitFor.Message<Ping>("go");
            log.Add("message");
            yield return WaitFor.Seconds(1f);
            log.Add("second");
        }

        [Fact]
        public void Chore_waits_for_a_message_then_for_seconds_of_game_time()
        {
            World.StartView(View);
            var log = new List<string>();
            // Chore.Execute starts the coroutine with log as its argument; it moves on only as
            // frames pass and messages arrive.
            Chore.Execute(WaitThenSleep, log);

            World.Frames(5);
            Assert.Empty(log);
            // The dispatch resumes the chore within the Dispatch call, so "message" is logged
            // before any further frame runs.
            GameSystem.Dispatch(new Ping(), "go");
            Assert.Equal(new[] { "message" }, log);
            // The timing relies on 50 frames being less than one second of game time and 65 frames
            // reaching it.
            World.Frames(50);
            Assert.Single(log);
            World.Frames(15);
            Assert.Equal(new[] { "message", "second" }, log);
        }

        [Fact]
        public void Reserved_dispatch_arrives_after_its_delay()
        {
            World.StartView(View);
            var recorder = new Recorder();
            GameSystem.RegisterModule(recorder);

            // Scheduled 0.5 s ahead, it is still pending after 20 frames and delivered by 40. Key
            // B reaches only Recorder's general handler.
            GameSystem.ReserveDispatch(0.5f, new Ping(), "B");
            World.Frames(20);
            Assert.Empty(recorder.log);
            World.Frames(20);
            Assert.Equal(new[] { "any" }, recorder.log);

            // A message a handler queues as already due comes next; the one being sent is not sent again.
            var queue = new DelayedMessageQueue();
            var sent = new List<string>();
            // These handlers are registered straight on the GameSystem instance with a lambda and
            // a key, not through a module. The sent.Count check queues D only on the first C call,
            // so a resent C would show up as a second "C".
            GameSystem.s_instance.RegisterHandler<Ping>(m => { sent.Add("C"); if (sent.Count == 1) queue.EnqueueAt(TimeEx.now - 1f, new Ping(), "D"); }, "C");
            GameSystem.s_instance.RegisterHandler<Ping>(m => sent.Add("D"), "D");
            queue.EnqueueAt(TimeEx.now, new Ping(), "C");
            // A single Dispatch call delivers everything due, including D, which was queued during
            // the call.
            queue.Dispatch();
            Assert.Equal(new[] { "C", "D" }, sent);
        }

        [Fact]
        public void Sync_dispatch_from_another_thread_arrives_on_the_next_update()
        {
            World.StartView(View);
            var recorder = new Recorder();
            GameSystem.RegisterModule(recorder);

            // Wait() makes the reserve finish on a pool thread before the assertion; nothing is
            // delivered until a frame runs on the test thread.
            System.Threading.Tasks.Task.Run(() => GameSystem.ReserveSyncDispatch(new Ping(), "B")).Wait();
            Assert.Empty(recorder.log);
            World.Frames(1);
            Assert.Equal(new[] { "any" }, recorder.log);
        }

        [Fact]
        public void Modules_update_in_priority_order_then_registration_order()
        {
            World.StartView(View);
            Ordered.updates.Clear();
            // Two default-priority modules, then an Early one. The Early one updates first
            // although it registered last, and the default ones keep their registration order.
            GameSystem.RegisterModule(new Ordered("first"));
            GameSystem.RegisterModule(new Ordered("second"));
            GameSystem.RegisterModule(new Ordered("early"), ModulePriority.Early);

            World.Frames(1);

            Assert.Equal(new[] { "early", "first", "second" }, Ordered.updates);
            // FindModule looks a module up by type; three Ordered instances are registered, and
            // the assertion only needs one back.
            Assert.NotNull(GameSystem.FindModule<Ordered>());
        }

        [Fact]
        public void Injection_fills_scene_objects_by_path_and_modules_registered_later()
        {
            World.StartView(View);
            var injected = new Injected();
            // Injected registers before any Doubler exists, so its doubler field can only be
            // filled when Doubler registers afterwards.
            GameSystem.RegisterModule(injected);
            var doubler = new Doubler();
            GameSystem.RegisterModule(doubler);

            Assert.Equal("Name_Label", injected.label.name);
            Assert.Equal("Window", injected.window.name);
            Assert.Same(doubler, injected.doubler);
        }

        [Fact]
        public void Fsm_module_switches_state_on_update_and_on_its_keys()
        {
            World.StartView(View);
            // F3 is registered as a watched key, and the module is registered Early. It updates
            // first, so it has read the key before the FSM module's update in the same frame.
            var input = new InputModule();
            input.RegisterDownKey(KeyCode.F3);
            GameSystem.RegisterModule(input, ModulePriority.Early);
            var fsm = new SampleFSMModule();
            GameSystem.RegisterModule(fsm);
            Assert.Equal(SampleFSMModule.State.Start, fsm.state);

            // A single frame moves SampleFSMModule from Start to Open without any input.
            World.Frames(1);
            Assert.Equal(SampleFSMModule.State.Open, fsm.state);

            // A simulated F3 press moves the FSM to Close and records Open as prevState.
            Input.SimulateKey(KeyCode.F3);
            World.Frames(1);
            Assert.Equal(SampleFSMModule.State.Close, fsm.state);
            Assert.Equal(SampleFSMModule.State.Open, fsm.prevState);
        }
    }
}
