// Stand-in for HurricaneVR's Il2Cpp proxies: the HexaBody rig's controller inputs and the hand grabber.
using UnityEngine;

namespace Il2CppHurricaneVR.Framework.Shared
{
    public class HVRHexaBodyInputs : Component
    {
        public HVRController LeftController = new HVRController();
        public HVRController RightController = new HVRController();
    }

    public class HVRController
    {
        public HVRButtonState JoystickButtonState;
    }

    public struct HVRButtonState
    {
        public bool Active;
    }
}

namespace Il2CppHurricaneVR.Framework.Core.Grabbers
{
    public class HVRHandGrabber : Component { }
}
