// The host's part: plays the game and MelonLoader (stand-ins in stubs/) around FireballMod.
// Each line of standard input is "<left> <right> <frames>": stick states (1 clicked and held, 0 released), then frames of 1/60 s.
using System;
using System.Linq;
using Il2Cpp;
using Il2CppHurricaneVR.Framework.Shared;
using MelonLoader;
using UnityEngine;

MelonHost.Load(typeof(FireballMod.Core).Assembly);
StickHealth stickman = Level.Load(args.Length > 0 ? args[0] : Level.Name);
HVRHexaBodyInputs inputs = GameObject.Find("Hexa4Rig26.10.23").GetComponentInChildren<HVRHexaBodyInputs>();

string line;
while ((line = Console.ReadLine()) != null)
{
    // Each line needs three integers: a shorter line throws at step[2], and a non-number throws in
    // int.Parse.
    int[] step = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
    inputs.LeftController.JoystickButtonState.Active = step[0] == 1;
    inputs.RightController.JoystickButtonState.Active = step[1] == 1;
    // Frames run at 60 per second, so "1 0 60" holds the left stick clicked for one second.
    for (int i = 0; i < step[2]; i++) MelonHost.Frame(1f / 60f);

    Console.WriteLine($"t={Time.time:F2}s");
    foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.name.StartsWith("Fireball")))
        Console.WriteLine($"  {t.gameObject.name} at {t.position} scale {t.localScale.x:F2}");
    Console.WriteLine($"  Stickman health {stickman.health:F1} at {stickman.transform.position}");
}
