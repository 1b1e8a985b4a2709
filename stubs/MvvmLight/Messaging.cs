// Stand-in for GalaSoft.MvvmLight.Messaging (MvvmLight is not served by the package registry):
// a messenger that hands each sent message to the actions registered for its type, until their recipient unregisters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);

        void Unregister<TMessage>(object recipient);

        void Send<TMessage>(TMessage message);
    }

    public class Messenger : IMessenger
    {
        private readonly object _sync = new object();
        /// <summary>
        /// Recipients and their actions are held by strong references here, so a registered
        /// recipient stays alive until it unregisters; MvvmLight's Messenger holds them through
        /// weak references.
        /// </summary>
        private readonly List<Tuple<Type, object, Delegate>> _actions = new List<Tuple<Type, object, Delegate>>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (_sync)
            {
                _actions.Add(Tuple.Create(typeof(TMessage), recipient, (Delegate)action));
            }
        }

        public void Unregister<TMessage>(object recipient)
        {
            lock (_sync)
            {
                _actions.RemoveAll(a => a.Item1 == typeof(TMessage) && a.Item2 == recipient);
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Action<TMessage>> receivers;
            lock (_sync)
            {
                receivers = _actions.Where(a => a.Item1 == typeof(TMessage)).Select(a => (Action<TMessage>)a.Item3).ToList();
            }
            foreach (var receive in receivers)
            {
                receive(message);
            }
        }
    }

    public class MessageBase
    {
        public MessageBase(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; protected set; }
    }
}
