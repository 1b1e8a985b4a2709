// Stand-in for GalaSoft.MvvmLight.Messaging (MvvmLight is not served by the package registry):
// a messenger that hands each sent message to the actions registered for its type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);

        void Send<TMessage>(TMessage message);
    }

    public class Messenger : IMessenger
    {
        private readonly object _sync = new object();
        private readonly List<KeyValuePair<Type, Delegate>> _actions = new List<KeyValuePair<Type, Delegate>>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (_sync)
            {
                _actions.Add(new KeyValuePair<Type, Delegate>(typeof(TMessage), action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Action<TMessage>> receivers;
            lock (_sync)
            {
                receivers = _actions.Where(a => a.Key == typeof(TMessage)).Select(a => (Action<TMessage>)a.Value).ToList();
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
