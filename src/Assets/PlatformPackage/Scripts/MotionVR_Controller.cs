using UnityEngine;

namespace LorreNix.PlatformPackage
{
    // Manage how modifiers data will be retrieved
    public class MotionVR_Controller : Singleton<MotionVR_Controller>
    {

        public enum ControlType
        {
            Disable,

            Transform,  // Will use transform to control platform movement (ex: main camera transform)
            Custom,     // Will use inputed modifiers to control platform movement

            Flexible,   // Will use static VR modifiers to control platform movement
            ManuallyControlled,   // Will use Input to control platform movement

        }
        public bool activeOnStart = true;

        public ControlType controlType;
        #region transform parameters
        [Header("Transform type")]
        public Transform targetObject;
        public Transform baseTransform;
        #endregion

        #region custom parameters

        [Header("Custom type")]
        public LogicalModifiers logicalModifiers;

        #endregion
        // Use this for initialization
        void Start()
        {
            // With activeOnStart false, this script never activates the manager, so Update sends
            // nothing until something else activates it.
            if (activeOnStart)
            {
                MotionVR_Manager.Activate();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Modifiers go out only while MotionVR or MotionVR Plus reports Running. In any other
            // state the control type has no effect that frame.
            if (MotionVR_Manager.GetState_MotionVR() == State.Running || 
                MotionVR_Manager.GetState_MotionVRPlus() == State.Running)
            {
                switch (controlType)
                {
                    case ControlType.Disable:
                        break;
                    case ControlType.Transform:
                        // A new LogicalModifiers is built every frame, so moving either transform
                        // changes the very next send.
                        MotionVR_Manager.SendModifiers(new LogicalModifiers(targetObject, baseTransform));
                        break;
                    case ControlType.Custom:
                        // The inspector field is sent as is each frame, so edits to it apply on
                        // the next Update.
                        MotionVR_Manager.SendModifiers(logicalModifiers);
                        break;
                    case ControlType.Flexible:
                        MotionVR_Manager.SendModifiers(MotionVR_Manager.GetModifiersFromStaticVR());
                        break;
                    case ControlType.ManuallyControlled:
                        MotionVR_Manager.SendModifiers(MotionVR_Manager.GetModifiersFromInputs()); 
                        break;
                }
            }
        }
    }
}
