// Stand-in for Unity's player loop, clock and physics queries; not Unity's code. Engine.Step is the
// engine's own part, which the example and the tests call in place of Unity running frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; }
    }

    public static class Engine
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Messages = new Dictionary<(Type, string, int), MethodInfo>();

        // Runs frames: Start once, then FixedUpdate, Update and LateUpdate, on each enabled behaviour
        // of each active object.
        public static void Step(float deltaTime, int frames = 1)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                Time.deltaTime = Time.fixedDeltaTime = deltaTime;
                var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
                foreach (var behaviour in behaviours)
                    if (Runs(behaviour) && !behaviour.m_Started)
                    {
                        behaviour.m_Started = true;
                        Call(behaviour, "Start");
                    }
                foreach (var message in new[] { "FixedUpdate", "Update", "LateUpdate" })
                    foreach (var behaviour in behaviours)
                        if (Runs(behaviour) && behaviour.m_Started) Call(behaviour, message);
            }
        }

        static bool Runs(MonoBehaviour behaviour) => behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        // Awake, once, for each behaviour that has become active.
        internal static void Wake(GameObject go)
        {
            foreach (var behaviour in go.GetComponentsInChildren<MonoBehaviour>())
                if (!behaviour.m_Awoken)
                {
                    behaviour.m_Awoken = true;
                    Call(behaviour, "Awake");
                }
        }

        // Sends a message as Unity does: by name, private methods too; an exception is logged, not thrown.
        internal static void Call(object target, string name, params object[] args)
        {
            var key = (target.GetType(), name, args.Length);
            if (!s_Messages.TryGetValue(key, out var method))
            {
                for (var type = target.GetType(); method == null && type != null; type = type.BaseType)
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                s_Messages[key] = method;
            }
            try { method?.Invoke(target, args); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }
    }

    public static class Physics
    {
        // The colliders of active objects that a sphere at position reaches.
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Object.FindObjectsOfType<Collider>().Where(c => (c.transform.position - position).magnitude <= radius + c.radius).ToArray();
    }
}
