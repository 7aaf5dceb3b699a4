/*
 * Sample forwards each input to its current state and calls SetContext(this) before every call and
 * on every switch. SwitchTo calls Leaving on the old state, then installs the new one and calls
 * Entered on it.
 */
namespace Melvezo.StateMachine_p1
{
    public class Sample : ISampleInput
    {
        public int IntValue;
        public float FloatValue;

        SampleState currentState;

        /// <summary>
        /// This constructor has no access modifier, so it is private and only code inside Sample
        /// can create an instance.
        /// </summary>
        Sample()
        {
            currentState = new Sample_Walk();
            currentState.SetContext(this);
        }

        public void Walk()
        {
            currentState.SetContext(this);
            currentState.Walk();
        }

        public void Stop()
        {
            currentState.SetContext(this);
            currentState.Stop();
        }

        public void Hit()
        {
            currentState.SetContext(this);
            currentState.Hit();
        }

        public void SwitchTo( SampleState state ) {
            currentState.Leaving();
            currentState = state;
            currentState.SetContext(this);
            state.Entered();
        }
    }
}
