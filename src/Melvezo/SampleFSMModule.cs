/*
 * A sample state machine module with three states that logs each event it handles. It begins in
 * Start, moves to Open on the first update it handles there, and then moves between Open and Close
 * when F3 or F4 is pressed. The attribute on each handler picks its state and, for key presses,
 * its key code, while the parameter type picks the event.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// These class-level inputs name the two keys that the key handlers below are tagged with.
    /// </summary>
    [FSMInput(typeof(InputModule.KeyDowned), KeyCode.F3)]
    [FSMInput(typeof(InputModule.KeyDowned), KeyCode.F4)]
    public class SampleFSMModule : FSMModule
    {
        public enum State { Start, Open, Close };

        public int intValue;
        public bool boolValue;
        public float floatValue;

        public override Enum initialState
        {
            get { return SampleFSMModule.State.Start; }
        }

        #region handler
        /// <summary>
        /// Tagged with null rather than a state, so this handler is bound to no state of the enum.
        /// </summary>
        [FSMHandler(null)]
        public void Null(FSM.Initialized e)
        {
            Debug.Log("Null.Initialized:");
        }

        [FSMHandler(State.Start)]
        public void Start(FSM.Entered e)
        {
            Debug.Log("Start.Entered:");
        }

        [FSMHandler(State.Start)]
        public void Start(FSM.Updating e)
        {
            Debug.Log("Start.Update:");
            // Switching here means Start lasts only until its first update.
            SwitchTo(State.Open);
        }

        [FSMHandler(State.Start)]
        public void Start(FSM.Leaving e)
        {
            Debug.Log("Start.Leaving:");
        }

        [FSMHandler(State.Open)]
        public void Open(FSM.Entered e)
        {
            Debug.Log("Open.Entered:");
        }

        [FSMHandler(State.Open)]
        public void Open(FSM.Leaving e)
        {
            Debug.Log("Open.Leaving:");
        }

        /// <summary>
        /// In Open, either F3 or F4 leads to Close.
        /// </summary>
        [FSMHandler(State.Open, KeyCode.F3)]
        public void Open_F3(InputModule.KeyDowned e)
        {
            Debug.Log("Open.KeyDown.Return: TransitionTo Close");
            SwitchTo(State.Close);
        }

        [FSMHandler(State.Open, KeyCode.F4)]
        public void Open_F4(InputModule.KeyDowned e)
        {
            Debug.Log("Open.KeyDown.Escape: TransitionTo Close");
            SwitchTo(State.Close);
        }

        [FSMHandler(State.Close)]
        public void Close(FSM.Entered e)
        {
            Debug.Log("Close.Entered:");
        }

        [FSMHandler(State.Close)]
        public void Close(FSM.Leaving e)
        {
            Debug.Log("Close.Leaving:");
        }

        /// <summary>
        /// In Close, only F3 leads back to Open.
        /// </summary>
        [FSMHandler(State.Close, KeyCode.F3)]
        public void Close_F3(InputModule.KeyDowned e)
        {
            Debug.Log("Close.KeyDown.Return: TransitionTo Open");
            SwitchTo(State.Open);
        }

        [FSMHandler(State.Close, KeyCode.F4)]
        public void Close_F4(InputModule.KeyDowned e)
        {
            Debug.Log("Close.KeyDown.Escape: TransitionTo Close");
            SwitchTo(State.Close);
        }
        #endregion
    }
}
