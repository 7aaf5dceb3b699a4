/*
 * States for a small state machine over Sample: a base whose Walk, Stop and Hit do nothing unless
 * overridden, plus walk and run states.
 */
using UnityEngine;

namespace Melvezo.StateMachine_p1
{
    public class SampleState : StateBase<Sample>, ISampleInput
    {
        public SampleState() {
        }

        public virtual void Walk() {
        }

        public virtual void Stop() {
        }

        public virtual void Hit() {
        }
    }

    public class Sample_Walk : SampleState<Sample_Walk>
    {
        public Sample_Walk() {
        }

        public override void Walk() {
        }
        /// <summary>
        /// Stop moves the context to the run state, whose own Stop moves it back, so repeated Stop
        /// calls alternate between the two.
        /// </summary>
        public override void Stop() {
            Context.SwitchTo(Sample_Run.Instance);
        }
    }

    public class Sample_Run : SampleState<Sample_Run>
    {
        public Sample_Run() {
        }

        public override void Walk() {
        }

        public override void Stop() {
            Context.SwitchTo(Sample_Walk.Instance);
        }
    }
    }
