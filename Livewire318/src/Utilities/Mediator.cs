/*
 * Passes messages by name between parts of the program that do not know each other: the main window
 * registers a handler under a name (e.g. "MessageBox Window"), and a view model sends that name a
 * parameter and gets the handler's result back.
 */
using System;
using System.Collections.Generic;

namespace Livewire318.Utilities
{
    public sealed class Mediator
    {
        private static readonly Mediator _Instance = new Mediator();
        private readonly Dictionary<string, Func<object, object>> Handlers = new Dictionary<string, Func<object, object>>();

        public static Mediator Instance { get { return _Instance; } }

        /// <summary>
        /// A second registration under a name replaces the first.
        /// </summary>
        public void Register(string Message, Func<object, object> Handler)
        {
            lock (Handlers)
            {
                Handlers[Message] = Handler;
            }
        }

        /// <summary>
        /// Runs the handler registered under the name on the calling thread and returns its result,
        /// or null when no handler is registered.
        /// </summary>
        public object SendMessage(string Message, object Parameter)
        {
            Func<object, object> handler;
            lock (Handlers)
            {
                if (!Handlers.TryGetValue(Message, out handler))
                    return null;
            }
            return handler(Parameter);
        }
    }
}
