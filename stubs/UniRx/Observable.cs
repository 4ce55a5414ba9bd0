// Stand-in for UniRx: the operators the client calls, handed on to System.Reactive (Subscribe(Action) is System.Reactive's own).
using System;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
            => System.Reactive.Linq.Observable.SkipWhile(source, predicate);

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
            => System.Reactive.Linq.Observable.Take(source, count);
    }
}
