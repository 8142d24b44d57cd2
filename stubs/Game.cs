// Stand-in for the game's Il2Cpp proxies (namespace Il2Cpp) and its level: the HexaBody rig with both hands,
// facing +z, and a stickman a few metres ahead.
using Il2CppHurricaneVR.Framework.Core.Grabbers;
using Il2CppHurricaneVR.Framework.Shared;
using MelonLoader;
using UnityEngine;

namespace Il2Cpp
{
    public class StickHealth : Component
    {
        public float health = 100f;
        public void HitByBullet(Vector3 point, float damage, bool flag) => health -= damage;
    }

    public static class Level
    {
        public const string Name = "StickmanArena";

        public static StickHealth Load(string sceneName = Name)
        {
            StickHealth stickman = null;
            MelonHost.LoadScene(1, sceneName, () =>
            {
                GameObject rig = new GameObject("Hexa4Rig26.10.23");
                rig.AddComponent<HVRHexaBodyInputs>();
                AddHand(rig, "Physics LeftHand", -0.3f);
                AddHand(rig, "Physics RightHand", 0.3f);

                GameObject man = new GameObject("Stickman");
                man.transform.position = new Vector3(0f, 1.2f, 4f);
                man.AddComponent<SphereCollider>();
                man.AddComponent<Rigidbody>().mass = 80f;
                stickman = man.AddComponent<StickHealth>();
            });
            return stickman;
        }

        static void AddHand(GameObject rig, string name, float x)
        {
            GameObject hand = new GameObject(name);
            hand.transform.SetParent(rig.transform);
            hand.transform.localPosition = new Vector3(x, 1.2f, 0.3f);
            hand.AddComponent<HVRHandGrabber>();
        }
    }
}
