// Stand-in for UniTask (Cysharp.Threading.Tasks): task-like UniTask and UniTask<T> with their own
// async method builders, and waits driven by the engine loop's frames. Continuations run on the
// loop's thread, when the awaited work ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly UniTaskPromise promise;

        internal UniTask(UniTaskPromise promise)
        {
            this.promise = promise;
        }

        public Awaiter GetAwaiter() => new Awaiter(promise);

        /// <summary>
        /// Ends on the first frame where the deltaTime summed since the call reaches the delay.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay)
        {
            float elapsed = 0;
            return UniTaskLoop.Wait(() => (elapsed += Time.deltaTime) * 1000f >= millisecondsDelay);
        }

        public static UniTask DelayFrame(int delayFrameCount)
        {
            int frames = 0;
            return UniTaskLoop.Wait(() => ++frames >= delayFrameCount);
        }

        public static UniTask NextFrame() => DelayFrame(1);

        public static UniTask WaitUntil(Func<bool> predicate) => UniTaskLoop.Wait(predicate);

        /// <summary>
        /// Ends when every task has; faults with the first fault once all have ended.
        /// </summary>
        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            var awaiters = tasks.Select(t => t.GetAwaiter()).ToList();
            var promise = new UniTaskPromise();
            int remaining = awaiters.Count;
            Exception fault = null;

            void OnEnded(Awaiter awaiter)
            {
                try
                {
                    awaiter.GetResult();
                }
                catch (Exception exception)
                {
                    fault = fault ?? exception;
                }

                if (--remaining == 0)
                {
                    promise.End(null, fault);
                }
            }

            if (remaining == 0)
            {
                return default;
            }

            foreach (var awaiter in awaiters)
            {
                awaiter.OnCompleted(() => OnEnded(awaiter));
            }

            return new UniTask(promise);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskPromise promise;

            internal Awaiter(UniTaskPromise promise)
            {
                this.promise = promise;
            }

            public bool IsCompleted => promise == null || promise.IsCompleted;

            public void GetResult() => promise?.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (promise == null)
                {
                    continuation();
                }
                else
                {
                    promise.OnCompleted(continuation);
                }
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly UniTaskPromise promise;
        readonly T result;

        internal UniTask(UniTaskPromise promise, T result)
        {
            this.promise = promise;
            this.result = result;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;

            internal Awaiter(UniTask<T> task)
            {
                this.task = task;
            }

            public bool IsCompleted => new UniTask.Awaiter(task.promise).IsCompleted;

            public T GetResult() => task.promise == null ? task.result : (T)task.promise.GetResult();

            public void OnCompleted(Action continuation) => new UniTask.Awaiter(task.promise).OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>
    /// The shared state of a pending UniTask: it ends once, with a result or a fault, and then
    /// runs its continuations.
    /// </summary>
    internal sealed class UniTaskPromise
    {
        List<Action> continuations = new List<Action>();
        object result;
        ExceptionDispatchInfo fault;

        internal bool IsCompleted { get; private set; }
        internal bool Observed { get; private set; }

        internal void End(object value, Exception exception = null)
        {
            if (IsCompleted)
            {
                return;
            }

            result = value;
            IsCompleted = true;

            if (exception != null)
            {
                fault = ExceptionDispatchInfo.Capture(exception);
                UniTaskLoop.Faulted(this);
            }

            var waiting = continuations;
            continuations = null;
            waiting.ForEach(c => c());
        }

        internal void OnCompleted(Action continuation)
        {
            Observed = true;

            if (IsCompleted)
            {
                continuation();
            }
            else
            {
                continuations.Add(continuation);
            }
        }

        internal object GetResult()
        {
            Observed = true;
            fault?.Throw();
            return result;
        }
    }

    /// <summary>
    /// Frame waits: each is checked once a frame by the engine loop, from the frame after it was
    /// made.
    /// </summary>
    internal static class UniTaskLoop
    {
        static readonly List<(int frame, Func<bool> done, UniTaskPromise promise)> waits = new List<(int, Func<bool>, UniTaskPromise)>();
        static readonly List<UniTaskPromise> faulted = new List<UniTaskPromise>();

        internal static UniTask Wait(Func<bool> done)
        {
            var promise = new UniTaskPromise();
            waits.Add((Time.frameCount, done, promise));
            return new UniTask(promise);
        }

        internal static void Tick()
        {
            foreach (var wait in waits.ToList())
            {
                if (wait.frame == Time.frameCount)
                {
                    continue;
                }

                try
                {
                    if (!wait.done())
                    {
                        continue;
                    }
                    waits.Remove(wait);
                    wait.promise.End(null);
                }
                catch (Exception exception)
                {
                    waits.Remove(wait);
                    wait.promise.End(null, exception);
                }
            }
        }

        internal static void Faulted(UniTaskPromise promise) => faulted.Add(promise);

        /// <summary>
        /// A fault that nobody awaited by the end of the frame is logged and kept, as UniTask
        /// reports unobserved exceptions.
        /// </summary>
        internal static void ReportUnobserved()
        {
            foreach (var promise in faulted.ToList())
            {
                faulted.Remove(promise);

                if (!promise.Observed)
                {
                    try
                    {
                        promise.GetResult();
                    }
                    catch (Exception exception)
                    {
                        EngineLoop.Keep(exception);
                    }
                }
            }
        }

        internal static void Clear()
        {
            waits.Clear();
            faulted.Clear();
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        internal UniTaskPromise promise;
        Action moveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => new UniTask(promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult() => promise?.End(null);

        public void SetException(Exception exception)
        {
            promise = promise ?? new UniTaskPromise();
            promise.End(null, exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise = promise ?? new UniTaskPromise();
            moveNext = moveNext ?? StateMachineBox<TStateMachine>.Box(ref stateMachine, ref moveNext);
            awaiter.OnCompleted(moveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    /// <summary>
    /// Runs as the non-generic builder does and keeps the result of a method that ends at once.
    /// </summary>
    public struct AsyncUniTaskMethodBuilder<T>
    {
        AsyncUniTaskMethodBuilder core;
        T result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => new UniTask<T>(core.promise, result);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T value)
        {
            result = value;
            core.promise?.End(value);
        }

        public void SetException(Exception exception) => core.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => core.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => core.AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    /// <summary>
    /// Holds the state machine on the heap at its first await, so its later steps run on that one
    /// copy.
    /// </summary>
    sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        TStateMachine stateMachine;

        internal static Action Box(ref TStateMachine stateMachine, ref Action moveNext)
        {
            var box = new StateMachineBox<TStateMachine>();
            moveNext = box.MoveNext;
            box.stateMachine = stateMachine;
            return moveNext;
        }

        void MoveNext() => stateMachine.MoveNext();
    }
}
