// Phone stand-in (stubs/Device): counts the web requests in flight, so a command waits for the
// app's calls to the backend to come back before it prints the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace BelteNex.PhoneStandIn
{
    static class HttpWatch
    {
        static int s_inFlight;
        static int s_started;

        static long s_lastEvent = Environment.TickCount64;

        public static int InFlight => Volatile.Read(ref s_inFlight);

        /// <summary>Milliseconds since a request last started or ended (its handler is posted back after it ends).</summary>
        public static long QuietFor => Environment.TickCount64 - Interlocked.Read(ref s_lastEvent);

        public static void Start()
        {
            if (Interlocked.Exchange(ref s_started, 1) == 1)
                return;
            // The body of a response is read on a pool thread; with few cores a starved pool adds
            // new threads slowly, and the reply would reach the app after the screen is printed.
            ThreadPool.GetMinThreads(out var workers, out var io);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), Math.Max(io, 16));
            DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());
        }

        sealed class ListenerObserver : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new EventObserver(), name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        sealed class EventObserver : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> value)
            {
                Interlocked.Exchange(ref s_lastEvent, Environment.TickCount64);
                if (value.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref s_inFlight);
                else if (value.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref s_inFlight);
                }
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
