// Stand-in for MelonLoader: the mod base class, its logger, its coroutines and the [MelonInfo] it loads a mod by,
// and MelonHost, the host's part (the game and MelonLoader in it): loading the mod, scenes and frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MelonLoader
{
    public class MelonInfoAttribute : Attribute
    {
        public readonly Type SystemType;
        public readonly string Name;

        /// <summary>
        /// This stub drops the version and author arguments, which MelonLoader's attribute keeps as
        /// Version and Author.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            readonly string name;
            public Instance(string name) => this.name = name;
            public void Msg(string txt) => Console.WriteLine($"[{name}] {txt}");
            public void Warning(string txt) => Msg("[WARNING] " + txt);
        }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; internal set; }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
    }

    public static class MelonCoroutines
    {
        static readonly List<(IEnumerator routine, float resumeAt)> running = new();

        /// <summary>
        /// Start returns nothing in this stub, while MelonLoader's returns an object that
        /// MelonCoroutines.Stop accepts.
        /// </summary>
        public static void Start(IEnumerator routine) => Step(routine);

        static void Step(IEnumerator routine)
        {
            if (routine.MoveNext()) running.Add((routine, Time.time + (routine.Current is WaitForSeconds w ? w.seconds : 0f)));
        }

        internal static void Resume()
        {
            var due = running.Where(r => Time.time >= r.resumeAt).ToList();
            running.RemoveAll(due.Contains);
            foreach (var r in due) Step(r.routine);
        }
    }

    public static class MelonHost
    {
        static MelonMod mod;

        public static void Load(Assembly assembly)
        {
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
        }

        public static void LoadScene(int buildIndex, string sceneName, Action build)
        {
            foreach (GameObject go in GameObject.all.ToList()) UnityEngine.Object.Destroy(go);
            build();
            mod.OnSceneWasLoaded(buildIndex, sceneName);
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Physics.Simulate(deltaTime);
            mod.OnUpdate();
            MelonCoroutines.Resume();
        }
    }
}
