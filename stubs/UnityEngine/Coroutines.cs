// Stand-in for the Unity engine (not Unity's code): coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Resumes after this much scaled game time (next frame when zero or less).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Resumes later in the same frame, after all Updates and ordinary coroutine steps.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame() { }
    }

    /// <summary>Progress of a scene load or a web request; yield it to wait until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressValue;
        bool allowActivation = true;

        internal AsyncOperation() { }

        public bool isDone => IsDone();
        public float progress => Progress();

        /// <summary>A scene load holds at progress 0.9 while this is false.</summary>
        public bool allowSceneActivation
        {
            get => allowActivation;
            set => allowActivation = value;
        }

        internal virtual bool IsDone() => done;
        internal virtual float Progress() => progressValue;
    }

    /// <summary>Handle of a running coroutine, owned by the MonoBehaviour it was started on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal Coroutines.Wait wait;
        internal int resumeFrame;
        internal double dueTime;
        internal Coroutine waitCoroutine;
        internal AsyncOperation waitOperation;

        internal Coroutine(MonoBehaviour owner) { this.owner = owner; }
    }

    internal static class Coroutines
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Coroutine, Operation }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null.");
                return null;
            }
            var go = owner.owner;
            if (go == null || Object.IsNull(owner))
            {
                Debug.LogError("Coroutine couldn't be started because " + owner.GetType().Name + " has no GameObject.");
                return null;
            }
            if (go.isDestroyed || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + go.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner);
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running)
                if (co.owner == owner) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.finished = true;
            co.stack.Clear();
            co.waitCoroutine = null;
            co.waitOperation = null;
        }

        internal static void Clear()
        {
            foreach (var co in running) Finish(co);
            running.Clear();
        }

        static bool OwnerAlive(Coroutine co)
        {
            var go = co.owner.owner;
            return !co.owner.isDestroyed && go != null && !go.isDestroyed && !go.dying && go.activeInHierarchy;
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.finished)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Engine.LogException(e, "coroutine of " + co.owner.GetType().Name);
                    Finish(co);
                    return;
                }
                if (co.finished) return; // stopped from inside its own step
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue; // the parent continues at once
                }
                int next = Time.frameCount + 1;
                co.resumeFrame = next;
                co.waitCoroutine = null;
                co.waitOperation = null;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds ws:
                        co.wait = Wait.Seconds;
                        co.dueTime = Time.timeValue + ws.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.wait = Wait.EndOfFrame;
                        co.resumeFrame = Engine.InFrame && Engine.phase < Engine.Phase.EndOfFrame ? Time.frameCount : next;
                        return;
                    case Coroutine other:
                        co.wait = Wait.Coroutine;
                        co.waitCoroutine = other;
                        return;
                    case AsyncOperation op:
                        co.wait = Wait.Operation;
                        co.waitOperation = op;
                        return;
                    default:
                        co.wait = Wait.NextFrame;
                        return;
                }
            }
        }

        static bool Ready(Coroutine co)
        {
            if (Time.frameCount < co.resumeFrame) return false;
            switch (co.wait)
            {
                case Wait.Seconds: return Time.timeValue >= co.dueTime - 1e-6;
                case Wait.Coroutine: return co.waitCoroutine.finished;
                case Wait.Operation: return co.waitOperation.isDone;
                case Wait.EndOfFrame: return false;
                default: return true;
            }
        }

        /// <summary>Frame step: resumes coroutines whose wait is over (next frame, due time, finished coroutine or operation).</summary>
        internal static void RunFrame()
        {
            foreach (var co in running.ToArray())
            {
                if (co.finished) continue;
                if (!OwnerAlive(co)) { Finish(co); continue; }
                if (Ready(co)) Advance(co);
            }
            running.RemoveAll(c => c.finished);
        }

        /// <summary>End of the frame: resumes coroutines waiting for WaitForEndOfFrame.</summary>
        internal static void RunEndOfFrame()
        {
            foreach (var co in running.ToArray())
            {
                if (co.finished || co.wait != Wait.EndOfFrame || Time.frameCount < co.resumeFrame) continue;
                if (!OwnerAlive(co)) { Finish(co); continue; }
                Advance(co);
            }
            running.RemoveAll(c => c.finished);
        }
    }
}
