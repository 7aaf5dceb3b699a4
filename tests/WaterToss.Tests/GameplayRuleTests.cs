/*
 * Checks the rules beneath play directly, without booting the game. Fluid2 and its pressure
 * projection are checked on raw arrays. Start builds a WaterTank on a small scene that holds the
 * tokens each test lists. Run steps the tank the way the controller does (pump, gyro, simulation,
 * tank update, then one frame), so tokens move under the pumped water and the tilt. The Heard
 * module turns each goal, counter, combo, half-gold, multiplier and disappearance message into a
 * short string, so a test can compare the order and details of events as a list of lines.
 */
using WaterToss.View;
using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    /// <summary>
    /// The rules the play rests on: the fluid grid, and the tank with its tokens, on a small tank
    /// (the FrameBoxInput box, 6 x 8 around the origin) with a pump hole at the bottom.
    /// </summary>
    public class GameplayRuleTests
    {
        class Heard : Module
        {
            public readonly List<string> log = new List<string>();
            [Handler] void Goal(WaterToken.GoalAchieved m) { log.Add("goal " + m.waterToken.name); }
            [Handler] void Counter(WaterToken.GoalCounterIncreased m) { log.Add("counter " + m.waterToken.name); }
            [Handler] void Combo(WaterTank.ComboChanged m) { log.Add("combo " + m.level); }
            [Handler] void Half(WaterTank.PinballSpentHalfGold m) { log.Add("half " + m.gold); }
            [Handler] void Multiplied(WaterToken.Pinball_Multiplied m) { log.Add("x" + m.level + " " + m.waterToken.name); }
            /// <summary>
            /// Each disappearance is logged as the name and the point, followed by one word for
            /// each effect flag that is set: paid, killed, eaten, refunded.
            /// </summary>
            [Handler] void Gone(WaterToken.Disappeared m)
            {
                log.Add("gone " + m.waterToken.name + " " + m.waterToken.point
                    + (m.by_harvester ? " paid" : "") + (m.killEffect ? " killed" : "") + (m.hungryEffect ? " eaten" : "") + (m.refundEffect ? " refunded" : ""));
            }
        }

        /// <summary>
        /// The frame box is 6 wide and 8 tall around the origin, so it spans y from -4 to 4, and
        /// the pump hole at y -4 sits on its bottom edge.
        /// </summary>
        const string Tank =
            "Main : Melvezo.InitialExecution\n" +
            "3DRoot\n" +
            "3DRoot/FrameBoxInput : BoxCollider(size=(6,8,1))\n" +
            "3DRoot/Stage\n" +
            "3DRoot/Stage/PumpHole : Transform(localPosition=(0,-4,0))\n";

        /// <summary>
        /// A format string for one ring token in which {0} becomes its y. For example,
        /// string.Format(Ring, -3.5) puts a ring 0.5 above the bottom, right over the pump hole.
        /// </summary>
        const string Ring = " : WaterToken(kind=Ring; radius=0.5), Rigidbody, Transform(localPosition=(0,{0},0))\n";

        static WaterTank Start(string tokens, WaterTank.SimulationType mode, out Heard heard)
        {
            World.StartView(Tank + tokens);
            heard = new Heard();
            GameSystem.RegisterModule(heard);
            // Held upright: gravity points down the tank. The tilt filters are static: no earlier
            // game's readings in them.
            Model.Gyro = new Gyro();
            Input.SetAcceleration(new Vector3(0f, -1f, 0f));
            // The stage type is set in the model before SetupStage, which is given the same mode.
            Model.StageInfo.type = mode;
            var tank = new WaterTank();
            tank.Initialize();
            tank.SetupStage(mode, GameObject.Find("3DRoot/Stage").transform, null);
            return tank;
        }

        /// <summary> Fixed steps of the tank as WaterTossController runs them, pumping while pump(step). </summary>
        static void Run(WaterTank tank, int steps, Func<int, bool> pump = null)
        {
            // pump is asked once per step with the step index, and an unpumped step releases the
            // pump rather than keeping its last state.
            for (int i = 0; i < steps; i++)
            {
                if (pump != null && pump(i))
                    tank.ActivatePump(new PumpButton.Pushing());
                else
                    tank.DeactivatePump(new PumpButton.Released());
                // The gyro is read each step before the tank simulates, in the same order the
                // controller uses.
                Model.Gyro.Detect();
                tank.Simulate(Time.fixedDeltaTime);
                tank.Update(Time.fixedDeltaTime);
                World.Frames(1);
            }
        }

        [Fact]
        public void Pump_raises_the_water_above_the_hole_and_it_fades_after()
        {
            // A 24 × 32 grid; UpdateObstacles runs once before the first pump.
            var fluid = new Fluid2(24, 32);
            fluid.UpdateObstacles();
            for (int i = 0; i < 10; i++)
            {
                // Ten pumped steps of 0.02 s each. The rise is measured at column 12, the middle
                // of the 24 columns, which the test takes as above the hole; column 2 lies near
                // the side.
                fluid.Pump2(new Vector2(0.5f, 0f), 10f, 1f);
                fluid.Update(0.02f);
            }
            float pumped = fluid.GetVelocity(12, 4).y;
            // 200 unpumped steps, or 4 s of simulated time, for the flow to settle.
            for (int i = 0; i < 200; i++)
                fluid.Update(0.02f);

            Assert.True(pumped > 1f, "upward velocity above the hole: " + pumped);
            Assert.True(Math.Abs(fluid.GetVelocity(2, 4).y) < pumped * 0.2f, "far from the hole the water moves less");
            Assert.True(fluid.GetVelocity(12, 4).magnitude < pumped * 0.1f, "the water calms down");
        }

        [Fact]
        public void Projection_removes_the_divergence_of_a_flow()
        {
            // Each row has one extra cell at each end, and there is an extra row at the top and
            // the bottom, so cell (x, y) sits at x + 1 + (y + 1) × stride. For 24 × 32 that gives
            // a stride of 26 and 26 × 34 = 884 cells.
            int w = 24, h = 32, stride = w + 2, n = stride * (h + 2);
            var simulator = new Fluid2Simulator(w, h, stride, 20);
            float[] u = new float[n], v = new float[n], p = new float[n], div = new float[n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // u rises from sin(π·0.5/24) ≈ 0.065 at the left column to nearly 1 in the
                    // middle and falls again, and v does the same along y. The field therefore
                    // spreads outward and has clear divergence.
                    u[x + 1 + (y + 1) * stride] = (float)Math.Sin(Math.PI * (x + 0.5) / w);
                    v[x + 1 + (y + 1) * stride] = (float)Math.Sin(Math.PI * (y + 0.5) / h);
                }
            // Sums the absolute central differences over cells at least two cells in from each
            // edge. The missing factor of ½ and the grid spacing cancel in the before-and-after
            // ratio.
            Func<float> divergence = () =>
            {
                float sum = 0;
                for (int y = 2; y < h - 2; y++)
                    for (int x = 2; x < w - 2; x++)
                    {
                        int i = x + 1 + (y + 1) * stride;
                        sum += Math.Abs(u[i + 1] - u[i - 1] + v[i + stride] - v[i - stride]);
                    }
                return sum;
            };

            float before = divergence();
            simulator.Project(u, v, p, div, new int[n]);

            // The projection must cut the summed divergence to under 30 % of its starting value.
            Assert.True(divergence() < before * 0.3f, before + " -> " + divergence());
        }

        [Fact]
        public void A_pumped_ring_drops_onto_the_goal_and_clears_the_stage()
        {
            Heard heard;
            var tank = Start(
                "3DRoot/Stage/Ring1" + string.Format(Ring, -3.5) +
                "3DRoot/Stage/Pole1 : WaterToken(kind=Goal; isPole=true; radius=0.6), Transform(localPosition=(0,0.5,0))\n",
                WaterTank.SimulationType.Normal, out heard);

            // During 100 unpumped steps the ring stays down, nothing is heard, and the stage is
            // not clear.
            Run(tank, 100);
            Assert.False(tank.CheckClearCondition());
            Assert.Empty(heard.log);

            // Pumping only the first 30 of 300 steps lifts the ring and then leaves it time to
            // drop onto the pole at y 0.5.
            Run(tank, 300, i => i < 30);

            // The pole first counts the ring and then reports its goal, and the caught ring ends
            // up among the harvested tokens.
            Assert.Equal(new[] { "counter Pole1", "goal Pole1" }, heard.log);
            Assert.True(tank.CheckClearCondition());
            Assert.Single(tank.harvestedTokens);
        }

        [Fact]
        public void Catches_in_quick_succession_raise_the_combo()
        {
            Heard heard;
            var tank = Start(
                "3DRoot/Stage/Ring1" + string.Format(Ring, -3.5) +
                "3DRoot/Stage/Ring2" + string.Format(Ring, -2.8) +
                "3DRoot/Stage/Pole1 : WaterToken(kind=Goal; isPole=true; goalCount=2; radius=0.6), Transform(localPosition=(0,0.5,0))\n",
                WaterTank.SimulationType.Normal, out heard);

            Run(tank, 400, i => i < 30);

            // With goalCount 2 the pole counts both rings before its goal, and two catches close
            // together give the Good combo.
            Assert.Equal(new[] { "counter Pole1", "counter Pole1", "goal Pole1", "combo Good" }, heard.log);
            // One catch is no combo, and nine reach the top level, Splendid.
            Assert.Equal(WaterTank.ComboLevel.None, WaterTank.GetComboLevel(1));
            Assert.Equal(WaterTank.ComboLevel.Splendid, WaterTank.GetComboLevel(9));
        }

        [Fact]
        public void Gold_lost_in_the_water_pays_nothing_and_gold_left_at_the_clear_is_paid_back()
        {
            Heard heard;
            var tank = Start(
                "3DRoot/Stage/Short : WaterToken(kind=Gold; point=10; life=1; radius=0.3), Rigidbody, Transform(localPosition=(2,-3,0))\n" +
                "3DRoot/Stage/Long : WaterToken(kind=Gold; point=7; life=20; radius=0.3), Rigidbody, Transform(localPosition=(-2,-3,0))\n",
                WaterTank.SimulationType.Normal, out heard);

            Run(tank, 60);
            // Short, with life 1, is killed within 60 steps and paid nothing. Long remains, so the
            // lowest and highest moving life are the same value.
            Assert.Equal(new[] { "gone Short 10 killed" }, heard.log);
            Assert.Equal(tank.GetMinMovingTokenLife(), tank.GetMaxMovingTokenLife());

            tank.ClearStage();
            // Clearing the stage cuts the life of what is left to 3.
            Assert.Equal(3f, tank.GetMaxMovingTokenLife());
            Run(tank, 160);

            // Long is then paid back as refunded, and with no moving token left the highest life
            // reads -1.
            Assert.Equal("gone Long 7 paid refunded", heard.log[1]);
            Assert.Equal(-1f, tank.GetMaxMovingTokenLife());
        }

        [Fact]
        public void The_hud_counter_rolls_from_its_value_to_a_new_target()
        {
            var counter = new TraceCounter();
            // Starts at 10 with a target of 10, then the target moves to 20.
            counter.Init(10, 10);
            counter.TargetCount = 20;
            // 60 updates of 1/60 s add up to one second, which is enough for the counter to roll
            // all the way to 20 and finish.
            for (int i = 0; i < 60; i++) counter.Update(1f / 60);

            Assert.Equal(20, counter.Current);
            Assert.True(counter.IsFinished);
        }

        [Fact]
        public void Pinball_ball_is_multiplied_and_the_shark_keeps_half_of_its_gold()
        {
            Heard heard;
            // Ball falls straight down onto the ×4 multiplier and then the shark, all at x -1.
            // Ball2 at x 2 falls straight into the pocket below it.
            var tank = Start(
                "3DRoot/Stage/Ball : WaterToken(kind=Gold; point=10; radius=0.3), Rigidbody, Transform(localPosition=(-1,3,0))\n" +
                "3DRoot/Stage/Times4 : WaterToken(kind=Multiplier; multiplier=4; radius=0.6), Transform(localPosition=(-1,0,0))\n" +
                "3DRoot/Stage/Shark : WaterToken(kind=Trap; radius=0.5), Transform(localPosition=(-1,-3.8,0))\n" +
                "3DRoot/Stage/Ball2 : WaterToken(kind=Gold; point=20; radius=0.3), Rigidbody, Transform(localPosition=(2,3,0))\n" +
                "3DRoot/Stage/Pocket : WaterToken(kind=Pocket; radius=0.6), Transform(localPosition=(2,-3.8,0))\n",
                WaterTank.SimulationType.Pinball, out heard);

            Run(tank, 100);
            Assert.False(tank.CheckClearCondition());
            Run(tank, 800);

            // The multiplied Ball reaches the shark, which is heard keeping half (half 20), and
            // Ball is paid 20 and eaten. Ball2 is paid 20 in the pocket.
            Assert.Contains("x4 Ball", heard.log);
            Assert.Contains("half 20", heard.log);
            Assert.Contains("gone Ball 20 paid eaten", heard.log);
            Assert.Contains("gone Ball2 20 paid", heard.log);
            // respawn ends at 1, and the emptied table counts as clear.
            Assert.Equal(1, tank.respawn);
            Assert.True(tank.CheckClearCondition());
        }
    }
}
