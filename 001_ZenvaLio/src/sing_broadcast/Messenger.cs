/*
 * Process-wide message hub. Register stores a handler keyed by message type and token. Send calls
 * every handler whose type is exactly T and whose token matches, so Send<int> never reaches a
 * Register<object> handler.
 */
using System;
using System.Collections.Generic;

namespace sing_broadcast
{
    /// <summary>
    /// 消息：按类型和 token 把消息送到注册的方法
    /// </summary>
    public class Messenger
    {
        public static readonly Messenger Default = new Messenger();

        private readonly List<Tuple<object, Type, string, Delegate>> _list = new List<Tuple<object, Type, string, Delegate>>();

        /// <summary>
        /// 注册
        /// </summary>
        public void Register<T>(object recipient, Action<T> action, string token)
        {
            lock (_list)
            {
                _list.Add(Tuple.Create(recipient, typeof(T), token, (Delegate)action));
            }
        }

        /// <summary>
        /// 发送
        /// </summary>
        public void Send<T>(T message, string token)
        {
            List<Tuple<object, Type, string, Delegate>> li;
            lock (_list)
            {
                // Matches are copied under the lock and invoked outside it, so a handler can
                // register or send without blocking. Handlers added during a send miss that
                // message.
                li = _list.FindAll(x => x.Item2 == typeof(T) && x.Item3 == token);
            }
            foreach (var item in li)
            {
                ((Action<T>)item.Item4)(message);
            }
        }
    }
}
