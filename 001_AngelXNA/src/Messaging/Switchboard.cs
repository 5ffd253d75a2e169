using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AngelXNA.Messaging
{
    /// <summary>
    /// Process-wide message hub. Listeners subscribe to a message name (or to a message type)
    /// and receive every message broadcast under it. Broadcast queues the message until the
    /// next SendAllMessages (once a frame); BroadcastImmediate delivers it at once;
    /// DefferedBroadcast queues it after a delay in seconds. While paused, queued and delayed
    /// messages are held; Unpause releases them.
    /// </summary>
    public class Switchboard
    {
        private class DeferredMessage
        {
            public Message m_message;
            public float m_timeLeft;
        }

        private static Switchboard s_instance = new Switchboard();

        private Dictionary<string, List<IMessageListener>> m_subscriptions = new Dictionary<string, List<IMessageListener>>();
        private Dictionary<Type, List<IMessageListener>> m_typeSubscriptions = new Dictionary<Type, List<IMessageListener>>();
        private List<Message> m_messageQueue = new List<Message>();
        private List<DeferredMessage> m_deferredMessages = new List<DeferredMessage>();
        private bool m_bPaused;
        private Stopwatch m_clock = Stopwatch.StartNew();
        private double m_lastSendTime = -1;
        private object m_lock = new object();

        private Switchboard()
        {
        }

        public static Switchboard Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Subscribes a listener to a message name. Subscribing twice has no further effect.
        /// </summary>
        public void Subscribe(string messageName, IMessageListener listener)
        {
            if (messageName == null || listener == null)
                return;

            lock (m_lock)
            {
                List<IMessageListener> listeners;
                if (!m_subscriptions.TryGetValue(messageName, out listeners))
                {
                    listeners = new List<IMessageListener>();
                    m_subscriptions[messageName] = listeners;
                }
                if (!listeners.Contains(listener))
                    listeners.Add(listener);
            }
        }

        /// <summary>
        /// Subscribes a listener to every message that is of the given type (or derives from it),
        /// whatever its name.
        /// </summary>
        public void Subscribe(Type messageType, IMessageListener listener)
        {
            if (messageType == null || listener == null)
                return;

            lock (m_lock)
            {
                List<IMessageListener> listeners;
                if (!m_typeSubscriptions.TryGetValue(messageType, out listeners))
                {
                    listeners = new List<IMessageListener>();
                    m_typeSubscriptions[messageType] = listeners;
                }
                if (!listeners.Contains(listener))
                    listeners.Add(listener);
            }
        }

        public void Unsubscribe(string messageName, IMessageListener listener)
        {
            if (messageName == null || listener == null)
                return;

            lock (m_lock)
            {
                List<IMessageListener> listeners;
                if (m_subscriptions.TryGetValue(messageName, out listeners))
                {
                    listeners.Remove(listener);
                    if (listeners.Count == 0)
                        m_subscriptions.Remove(messageName);
                }
            }
        }

        /// <summary>
        /// Queues the message; it reaches its subscribers on the next SendAllMessages.
        /// </summary>
        public void Broadcast(Message message)
        {
            if (message == null)
                return;

            lock (m_lock)
            {
                m_messageQueue.Add(message);
            }
        }

        /// <summary>
        /// Delivers the message to its current subscribers before returning.
        /// </summary>
        public void BroadcastImmediate(Message message)
        {
            if (message == null)
                return;

            Deliver(message);
        }

        /// <summary>
        /// Queues the message once the given number of seconds has passed (not counting time
        /// spent paused).
        /// </summary>
        public void DefferedBroadcast(Message message, float delay)
        {
            if (message == null)
                return;

            DeferredMessage deferred = new DeferredMessage();
            deferred.m_message = message;
            deferred.m_timeLeft = delay;
            lock (m_lock)
            {
                m_deferredMessages.Add(deferred);
            }
        }

        public void Pause()
        {
            m_bPaused = true;
        }

        public void Unpause()
        {
            m_bPaused = false;
            m_lastSendTime = m_clock.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// Called once a frame: counts down delayed messages by the real time since the last
        /// call, then delivers every queued message. Messages broadcast while delivering wait for
        /// the next call. Does nothing while paused, and time spent paused is not counted.
        /// </summary>
        public void SendAllMessages()
        {
            double now = m_clock.Elapsed.TotalSeconds;
            float dt = m_lastSendTime < 0 ? 0 : (float)(now - m_lastSendTime);
            m_lastSendTime = now;

            if (m_bPaused)
                return;

            List<Message> toSend;
            lock (m_lock)
            {
                for (int i = 0; i < m_deferredMessages.Count; )
                {
                    DeferredMessage deferred = m_deferredMessages[i];
                    deferred.m_timeLeft -= dt;
                    if (deferred.m_timeLeft <= 0)
                    {
                        m_messageQueue.Add(deferred.m_message);
                        m_deferredMessages.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }

                if (m_messageQueue.Count == 0)
                    return;
                toSend = m_messageQueue;
                m_messageQueue = new List<Message>();
            }

            for (int i = 0; i < toSend.Count; ++i)
            {
                Deliver(toSend[i]);
            }
        }

        private void Deliver(Message message)
        {
            List<IMessageListener> receivers = new List<IMessageListener>();
            lock (m_lock)
            {
                List<IMessageListener> listeners;
                if (message.Name != null && m_subscriptions.TryGetValue(message.Name, out listeners))
                {
                    receivers.AddRange(listeners);
                }
                foreach (KeyValuePair<Type, List<IMessageListener>> pair in m_typeSubscriptions)
                {
                    if (pair.Key.IsInstanceOfType(message))
                    {
                        for (int i = 0; i < pair.Value.Count; ++i)
                        {
                            if (!receivers.Contains(pair.Value[i]))
                                receivers.Add(pair.Value[i]);
                        }
                    }
                }
            }

            for (int i = 0; i < receivers.Count; ++i)
            {
                // A listener unsubscribed by an earlier receiver of this message is skipped.
                if (IsSubscribed(message, receivers[i]))
                    receivers[i].ReceiveMessage(message);
            }
        }

        private bool IsSubscribed(Message message, IMessageListener listener)
        {
            lock (m_lock)
            {
                List<IMessageListener> listeners;
                if (message.Name != null && m_subscriptions.TryGetValue(message.Name, out listeners) && listeners.Contains(listener))
                    return true;
                foreach (KeyValuePair<Type, List<IMessageListener>> pair in m_typeSubscriptions)
                {
                    if (pair.Key.IsInstanceOfType(message) && pair.Value.Contains(listener))
                        return true;
                }
            }
            return false;
        }
    }
}
