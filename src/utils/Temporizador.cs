/*
 * Runs a callback once on the UI thread after a delay, through Device.StartTimer, unless Stop is
 * called first.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace Applicacion.utils
{
    public class Temporizador
    {
        readonly TimeSpan timespan;
        readonly Action callback;
        System.Threading.CancellationTokenSource cancellation;
        public Temporizador(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
            this.cancellation = new System.Threading.CancellationTokenSource();
        }

        public  void Start()
        {
            var cts = this.cancellation; // safe copy
            // Returning false makes each Start fire at most once; two calls to Start schedule two
            // independent runs.
            Device.StartTimer(this.timespan, () =>
            {
                if (cts.IsCancellationRequested) return false;
                this.callback.Invoke();
                return false; // or true for periodic behavior
            });
        }
        public void Stop()
        {
            // Swapping in a fresh source before cancelling the old one skips every pending Start,
            // while Starts made afterwards capture the new, uncancelled source.
            System.Threading.Interlocked.Exchange(ref this.cancellation, new System.Threading.CancellationTokenSource()).Cancel();
        }
    }

}
