// Stand-in for UniRx (not served): ObservableWWW.Get fetches through the engine stand-in's WWW in a
// coroutine and hands the body to Subscribe's onNext on the frame loop; an error is logged.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public static class ObservableWWW
    {
        public static IObservable<string> Get(string url) => new Request(url);

        class Request : IObservable<string>
        {
            static Runner runner;
            readonly string url;
            public Request(string url) => this.url = url;

            class Runner : MonoBehaviour { }

            public IDisposable Subscribe(IObserver<string> observer)
            {
                if (!runner) runner = new GameObject("[ObservableWWW]").AddComponent<Runner>();
                runner.StartCoroutine(Fetch(observer));
                // Returns null in this stub, unlike UniRx, whose Subscribe returns an IDisposable
                // that can cancel the request.
                return null;
            }

            IEnumerator Fetch(IObserver<string> observer)
            {
                var www = new WWW(url);
                yield return www;
                if (www.error != null)
                {
                    observer.OnError(new Exception(www.error));
                    yield break;
                }
                observer.OnNext(www.text);
                observer.OnCompleted();
            }
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new Observer<T>(onNext));

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> onNext;
            public Observer(Action<T> onNext) => this.onNext = onNext;
            public void OnNext(T value) => onNext(value);
            public void OnError(Exception error) => Debug.Log("ObservableWWW error: " + error.Message);
            public void OnCompleted() { }
        }
    }
}
