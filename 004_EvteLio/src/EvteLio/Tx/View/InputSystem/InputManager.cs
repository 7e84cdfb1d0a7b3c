/*
 * Holds the input mode as a state machine over BaseStates, changed only by applying
 * BaseTransitions. Awake registers the component as TXI.InputManager, builds the machine in state
 * None and then calls OnAwake. Init must follow, since it subscribes the change handler and
 * applies Init to reach FullInput. Each public method applies one transition, and Reset returns to
 * None and drops the handler. Subclasses react through OnAwake, OnInit and OnMainStateChange.
 */
using EvteLio.Tx.FSM;
using UnityEngine;

namespace EvteLio.Tx.View.InputSystem
{
    //We want our inputmanager must provide simple interface for
    //  to set and other managers.
    //Virtual function wont produce unity exceptions when they used
    //  in initialization (Awake, Start), so far we can execute them 
    //  for Init process in other managers.
    //Also there are State enum for get current input state.

    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Normal, Neutral and Idle share FullInput's value and OutOfControl shares CameraInput's,
        /// so State never returns them as separate values.
        /// </summary>
        public enum BaseStates
        {
            None,
            FullInput,
            CameraInput,
            NoInput,
            Normal = FullInput,
            Neutral = FullInput,
            Idle = FullInput,
            OutOfControl = CameraInput
        }

        public enum BaseTransitions
        {
            Init,
            StopUserInput,
            StartUserInput,
            StopAllInput,
            StartCameraInput,
            StartFullInput,
            Reset
        }

        protected FiniteStateMachine mainState;

        private void Awake()
        {
			TXI.InputManager = this;
            //Init base state machine
            mainState = new FiniteStateMachine();
            mainState.AddStates(typeof(BaseStates));
           
            // Single-state transitions: None reaches FullInput only by Init, FullInput and
            // CameraInput swap by StopUserInput and StartUserInput, and apart from Reset, NoInput
            // leaves only by StartCameraInput or StartFullInput.
            mainState.AddStateTransition(
                        BaseStates.None,
                        BaseStates.FullInput,
                        BaseTransitions.Init);

            mainState.AddStateTransition(
                BaseStates.FullInput,
                BaseStates.CameraInput,
                BaseTransitions.StopUserInput);

            mainState.AddStateTransition(
                BaseStates.CameraInput,
                BaseStates.FullInput,
                BaseTransitions.StartUserInput);

            // Reset is registered with all four states, and StopAllInput with NoInput and both
            // input states.
            mainState.AddGroupTransition(
                BaseTransitions.Reset,
                BaseStates.None,
                BaseStates.CameraInput,
                BaseStates.FullInput,
                BaseStates.NoInput);

            mainState.AddGroupTransition(
                BaseTransitions.StopAllInput,
                BaseStates.NoInput,
                BaseStates.CameraInput,
                BaseStates.FullInput);

            mainState.AddStateTransition(
                BaseStates.NoInput,
                BaseStates.CameraInput,
                BaseTransitions.StartCameraInput);

            mainState.AddStateTransition(
                BaseStates.NoInput,
                BaseStates.FullInput,
                BaseTransitions.StartFullInput);

            // The machine stays in None until Init is called.
            mainState.SetCurrentState(BaseStates.None);
            // Called after the machine is built, so overrides can already use mainState.
            OnAwake();
        }

        protected virtual void OnAwake()
        {

        }

        protected virtual void OnInit()
        {

        }

        /// <summary>
        /// Only called between Init and Reset, while the handler is subscribed.
        /// </summary>
        protected virtual void OnMainStateChange(BaseStates from, BaseStates to)
        {

        }

        public BaseStates State
        {
            get
            {
                return (BaseStates)mainState.GetCurrentState();
            }
        }

        public void Init()
        {
            // Subscribing before applying Init lets the first move to FullInput reach
            // OnMainStateChange; each Init adds the handler again, so a second Init without Reset
            // reports every change twice.
            mainState.onStateChange += OnStateChangeSubscriber;
            mainState.ApplyTransition(BaseTransitions.Init);
            OnInit();
        }

        public void Reset()
        {
            // Applied before unsubscribing, so the move back to None is still reported.
            mainState.ApplyTransition(BaseTransitions.Reset);
            mainState.onStateChange -= OnStateChangeSubscriber;
        }

        public void StopUserInput()
        {
            mainState.ApplyTransition(BaseTransitions.StopUserInput);
        }

        public void StartUserInput()
        {
            mainState.ApplyTransition(BaseTransitions.StartUserInput);
        }

        public void StopAllInput()
        {
            mainState.ApplyTransition(BaseTransitions.StopAllInput);
        }

        /// <summary>
        /// Applies StartFullInput, which is registered only from NoInput.
        /// </summary>
        public void StartAllInput()
        {
            mainState.ApplyTransition(BaseTransitions.StartFullInput);
        }

        public void StartCameraInput()
        {
            mainState.ApplyTransition(BaseTransitions.StartCameraInput);
        }

        private void OnStateChangeSubscriber(int from, int to, int transition)
        {
            // Converts the machine's int states to BaseStates and drops the transition argument.
            OnMainStateChange((BaseStates)from, (BaseStates)to);
        }
    }
}
