// Part of the host stand-in (the phone's Xamarin.Forms platform): the phone's one UI thread, with
// its own SynchronizationContext, so BeginInvokeOnMainThread, timers and the app's awaits come
// back to it, as they do on a device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Host
{
    public sealed class HiloUI : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> cola = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread hilo;
        int pendientes;
        int operaciones;

        /// <summary>What the app's code threw on the UI thread (an async void that failed, say).</summary>
        public List<Exception> Errores { get; } = new List<Exception>();
        public DateTime UltimaActividad { get; private set; } = DateTime.UtcNow;
        /// <summary>Work queued, or an async void method started here (an event handler, say) still running:
        /// its request's answer may be read after the request itself is counted as done.</summary>
        public bool Ocupado => Volatile.Read(ref pendientes) > 0 || Volatile.Read(ref operaciones) > 0;
        public bool EnHilo => Thread.CurrentThread == hilo;

        public HiloUI()
        {
            hilo = new Thread(Bucle) { IsBackground = true, Name = "UI" };
            hilo.Start();
        }

        void Bucle()
        {
            SetSynchronizationContext(this);
            foreach (var (accion, estado) in cola.GetConsumingEnumerable())
            {
                try
                {
                    accion(estado);
                }
                catch (Exception ex)
                {
                    lock (Errores)
                        Errores.Add(ex);
                    Console.Error.WriteLine("[UI] " + ex);
                }
                finally
                {
                    UltimaActividad = DateTime.UtcNow;
                    Interlocked.Decrement(ref pendientes);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pendientes);
            UltimaActividad = DateTime.UtcNow;
            cola.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (EnHilo)
                d(state);
            else
                Invocar(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operaciones);

        public override void OperationCompleted()
        {
            UltimaActividad = DateTime.UtcNow;
            Interlocked.Decrement(ref operaciones);
        }

        /// <summary>Runs the function on the UI thread and waits for its result; its exception comes back here.</summary>
        public T Invocar<T>(Func<T> funcion)
        {
            if (EnHilo)
                return funcion();
            T resultado = default;
            Exception error = null;
            using (var hecho = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { resultado = funcion(); }
                    catch (Exception ex) { error = ex; }
                    finally { hecho.Set(); }
                }, null);
                hecho.Wait();
            }
            if (error != null)
                throw new InvalidOperationException("En el hilo de la interfaz: " + error.Message, error);
            return resultado;
        }

        public void Invocar(Action accion) => Invocar(() => { accion(); return 0; });
    }
}
