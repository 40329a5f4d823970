/*
 * Idles until both the motion platform and the static platforms report State.Running, checking on
 * every Process, then moves to ConditionChoice. Enter and Exit do nothing.
 */
using UnityEngine;
using LorreNix.PlatformPackage;

namespace MCT.StateMachine
{
    public class WaitingConnections : State
    {
        public WaitingConnections(SharedData data) : base(data)
        {
        }

        public override void Enter()
        {
        }

        public override void Exit()
        {
        }

        public override StateBehaviour.State Process()
        {
            // If either device is not Running, the state keeps waiting; no timeout applies.
            if (MotionVRPlusIsRunning() && StaticVRAreRunning())
            {
                return new ConditionChoice(_sharedData);
            }
            else
            {
                return this;
            }
        }

        bool MotionVRPlusIsRunning()
        {
            return MotionVR_Manager.GetState_MotionVRPlus() == LorreNix.PlatformPackage.State.Running;
        }

        bool StaticVRAreRunning()
        {
            return StaticVR_Manager.GetState() == LorreNix.PlatformPackage.State.Running;
        }
    }
}
