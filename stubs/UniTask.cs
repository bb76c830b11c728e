// Stand-in for UniTask (Cysharp.Threading.Tasks): async return types whose continuations run on the
// frame loop of EngineHost, never on the thread pool. Written for this project from the game's
// calls; not UniTask's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// The outcome of one task, shared by the task and whoever awaits it.
    /// </summary>
    internal class Promise
    {
        private Action continuations;
        public bool IsCompleted { get; private set; }
        public Exception Error { get; private set; }

        public void SetResult() => Complete(null);
        public void SetException(Exception error) => Complete(error);

        private void Complete(Exception error)
        {
            if (IsCompleted) return;
            IsCompleted = true;
            Error = error;
            var toRun = continuations;
            continuations = null;
            toRun?.Invoke();
        }

        public void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else continuations += continuation;
        }

        public void ThrowIfFaulted()
        {
            if (Error != null) ExceptionDispatchInfo.Capture(Error).Throw();
        }

        public void Forget() => OnCompleted(() => { if (Error != null) Debug.LogException(Error); });
    }

    internal sealed class Promise<T> : Promise
    {
        public T Result;
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Promise promise;

        internal UniTask(Promise promise) => this.promise = promise;

        public static UniTask CompletedTask => default;

        public Awaiter GetAwaiter() => new Awaiter(promise);

        /// <summary>
        /// Runs on without being awaited; an exception is logged rather than lost.
        /// </summary>
        public void Forget() => promise?.Forget();

        /// <summary>
        /// Waits for scaled game time, or for real time when ignoreTimeScale is true.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false)
        {
            var p = new Promise();
            EngineHost.AddTimer(millisecondsDelay / 1000f, ignoreTimeScale, p.SetResult);
            return new UniTask(p);
        }

        /// <summary>
        /// Resumes on the next frame.
        /// </summary>
        public static UniTask Yield()
        {
            var p = new Promise();
            EngineHost.AddNextFrame(p.SetResult);
            return new UniTask(p);
        }

        /// <summary>
        /// Awaits the tasks one by one in array order, so a fault is thrown only after every
        /// earlier task in the array has finished; UniTask's WhenAll completes with the first fault
        /// as soon as it happens.
        /// </summary>
        public static async UniTask WhenAll(params UniTask[] tasks)
        {
            foreach (var task in tasks) await task;
        }

        /// <summary>
        /// Every task is started before any is awaited.
        /// </summary>
        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => WhenAll(tasks.ToArray());

        public static async UniTask<(T1, T2)> WhenAll<T1, T2>(UniTask<T1> task1, UniTask<T2> task2) => (await task1, await task2);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise promise;
            internal Awaiter(Promise promise) => this.promise = promise;
            public bool IsCompleted => promise == null || promise.IsCompleted;
            public void GetResult() => promise?.ThrowIfFaulted();
            public void OnCompleted(Action continuation) { if (promise == null) continuation(); else promise.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Promise<T> promise;

        internal UniTask(Promise<T> promise) => this.promise = promise;

        public Awaiter GetAwaiter() => new Awaiter(promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise<T> promise;
            internal Awaiter(Promise<T> promise) => this.promise = promise;
            public bool IsCompleted => promise == null || promise.IsCompleted;
            public T GetResult()
            {
                if (promise == null) return default;
                promise.ThrowIfFaulted();
                return promise.Result;
            }
            public void OnCompleted(Action continuation) { if (promise == null) continuation(); else promise.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>
    /// Fire-and-forget async return type; an exception is logged.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    /// <summary>
    /// Holds a copy of the state machine so that every later step runs the same one.
    /// </summary>
    internal sealed class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;
        public void MoveNext() => StateMachine.MoveNext();
    }

    internal static class StateMachineRunner
    {
        /// <summary>
        /// On the first await the builder's fields are set before the state machine is copied, so
        /// the copy shares its promise and continuation.
        /// </summary>
        public static Action For<TStateMachine>(ref Action moveNext, ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (moveNext != null) return moveNext;
            var runner = new StateMachineRunner<TStateMachine>();
            moveNext = runner.MoveNext;
            runner.StateMachine = stateMachine;
            return moveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private Promise promise;
        private Action moveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(promise ??= new Promise());
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => (promise ??= new Promise()).SetResult();
        public void SetException(Exception exception) => (promise ??= new Promise()).SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(Continuation(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Continuation(ref stateMachine));

        private Action Continuation<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise();
            return StateMachineRunner.For(ref moveNext, ref stateMachine);
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> promise;
        private Action moveNext;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => new UniTask<T>(promise ??= new Promise<T>());
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T result)
        {
            promise ??= new Promise<T>();
            promise.Result = result;
            promise.SetResult();
        }

        public void SetException(Exception exception) => (promise ??= new Promise<T>()).SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(Continuation(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Continuation(ref stateMachine));

        private Action Continuation<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            return StateMachineRunner.For(ref moveNext, ref stateMachine);
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private Action moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }
        public void SetException(Exception exception) => Debug.LogException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(Continuation(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Continuation(ref stateMachine));

        private Action Continuation<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => StateMachineRunner.For(ref moveNext, ref stateMachine);
    }
}
