// Stand-in for Unity's engine: coroutines and yield instructions (resumed by EngineLoop in their frame phase).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Fixed, Update, EndOfFrame }
        private enum Wait { NextFrame, Seconds, EndOfFrame, Fixed, Other }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        private readonly MonoBehaviour owner;
        private readonly IEnumerator root;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private Wait wait;
        private int waitFrame;
        private int waitFixed;
        private float resumeTime;
        private Coroutine waitFor;
        private bool done;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            running.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop() => done = true;

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running)
                if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        internal static void StopMatching(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running)
                if (ReferenceEquals(c.owner, owner) && ReferenceEquals(c.root, routine)) c.done = true;
        }

        internal static void Resume(Phase phase)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (!c.owner) { c.done = true; continue; }
                if (c.Ready(phase)) c.Advance();
            }
            running.RemoveAll(c => c.done);
        }

        private bool Ready(Phase phase)
        {
            switch (wait)
            {
                case Wait.Fixed: return phase == Phase.Fixed && EngineLoop.fixedStepCount > waitFixed;
                // Resumed right after LateUpdate here; Unity resumes these after the frame is
                // rendered.
                case Wait.EndOfFrame: return phase == Phase.EndOfFrame;
                case Wait.NextFrame: return phase == Phase.Update && Time.frameCount > waitFrame;
                case Wait.Seconds: return phase == Phase.Update && Time.frameCount > waitFrame && Time.time >= resumeTime;
                // Checked only in the Update phase, so the waiter can resume a phase later than in
                // Unity, which resumes it as soon as the other coroutine finishes.
                default: return phase == Phase.Update && waitFor.done;
            }
        }

        private void Advance()
        {
            while (stack.Count > 0 && !done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    done = true;
                    Debug.LogException(e, owner);
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                waitFrame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds s:
                        wait = Wait.Seconds;
                        resumeTime = Time.time + s.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        wait = Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        wait = Wait.Fixed;
                        waitFixed = EngineLoop.fixedStepCount;
                        return;
                    case Coroutine other:
                        if (other.done) continue;
                        wait = Wait.Other;
                        waitFor = other;
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    default:
                        wait = Wait.NextFrame;
                        return;
                }
            }
            done = true;
        }
    }
}
