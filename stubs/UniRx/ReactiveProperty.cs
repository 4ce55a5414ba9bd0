// Stand-in for UniRx: ReactiveProperty<T> on System.Reactive; subscribers get the current value, then each later distinct one (or forced one).
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReactiveProperty<T> : IObservable<T>
    {
        private readonly BehaviorSubject<T> subject = new BehaviorSubject<T>(default(T));
        private readonly object gate = new object();

        public T Value
        {
            get => subject.Value;
            set
            {
                lock (gate)
                {
                    if (EqualityComparer<T>.Default.Equals(subject.Value, value)) return;
                    subject.OnNext(value);
                }
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            lock (gate) subject.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }
}
