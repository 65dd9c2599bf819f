using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The parameters of one session that a polling group reads together, at the group's
    /// priority (the polling rate: 250 for Default). UpdateParameters asks each parameter for a
    /// fresh value and reports the round done through the updated callback once each has
    /// answered, or at once when the session stops (reconnects, aborts or goes away) and its
    /// reads are dropped. Event parameters answer only when their list changes, so they are asked
    /// but not waited for.
    /// </summary>
    public class UpdateGroup : IUpdateGroup
    {
        private readonly Action<IUpdateGroup> _updated;
        private readonly List<IUpdateValue> _parameters = new List<IUpdateValue>();
        private readonly Dictionary<IUpdateValue, List<object>> _users = new Dictionary<IUpdateValue, List<object>>();
        private readonly List<IUpdateValue> _pending = new List<IUpdateValue>();
        private ISession _roundSession;

        public UpdateGroup(int priority, Action<IUpdateGroup> updated)
        {
            Priority = priority;
            _updated = updated;
        }

        public int Priority { get; set; }

        public List<IUpdateValue> Parameters => new List<IUpdateValue>(_parameters);

        public bool IsEmpty => _parameters.Count == 0;

        /// <summary>
        /// A parameter is held once, however many users add it.
        /// </summary>
        public void Add(IUpdateValue parameter, object user)
        {
            List<object> users;
            if (!_users.TryGetValue(parameter, out users))
            {
                users = new List<object>();
                _users.Add(parameter, users);
                _parameters.Add(parameter);
            }
            users.Add(user);
        }

        /// <summary>
        /// The parameter leaves when its last user does; the round stops waiting for it.
        /// </summary>
        public void Remove(IUpdateValue parameter, object user)
        {
            List<object> users;
            if (!_users.TryGetValue(parameter, out users))
            {
                return;
            }
            users.Remove(user);
            if (users.Count == 0)
            {
                _users.Remove(parameter);
                _parameters.Remove(parameter);
                ParameterAnswered(parameter);
            }
        }

        public void Clear()
        {
            foreach (var parameter in _pending.ToArray())
            {
                StopWaitingFor(parameter);
            }
            StopListeningToSession();
            _parameters.Clear();
            _users.Clear();
        }

        /// <summary>
        /// A round still running is not started again.
        /// </summary>
        public void UpdateParameters()
        {
            if (_pending.Count > 0)
            {
                return;
            }
            foreach (var parameter in _parameters)
            {
                if (!(parameter is IEventParameter) && parameter.Session != null && parameter.Session.IsConnected)
                {
                    _pending.Add(parameter);
                }
            }
            bool waiting = _pending.Count > 0;
            if (waiting)
            {
                ListenToSession(_pending[0].Session);
            }
            foreach (var parameter in _parameters.ToArray())
            {
                if (_pending.Contains(parameter))
                {
                    parameter.SubscribeValueUpdatedNoImmediateCallback(ParameterAnswered);
                }
                parameter.UpdateValue(Priority);
            }
            if (!waiting)
            {
                _updated?.Invoke(this);
            }
        }

        private void ParameterAnswered(IUpdateValue parameter)
        {
            if (!_pending.Contains(parameter))
            {
                return;
            }
            StopWaitingFor(parameter);
            if (_pending.Count == 0)
            {
                FinishRound();
            }
        }

        private void StopWaitingFor(IUpdateValue parameter)
        {
            _pending.Remove(parameter);
            parameter.ValueUpdated -= ParameterAnswered;
        }

        private void FinishRound()
        {
            StopListeningToSession();
            _updated?.Invoke(this);
        }

        private void SessionStopped(ISession session)
        {
            foreach (var parameter in _pending.ToArray())
            {
                StopWaitingFor(parameter);
            }
            FinishRound();
        }

        private void ListenToSession(ISession session)
        {
            _roundSession = session;
            _roundSession.Reconnecting += SessionStopped;
            _roundSession.Aborted += SessionStopped;
            _roundSession.Disposed += SessionStopped;
        }

        private void StopListeningToSession()
        {
            if (_roundSession == null)
            {
                return;
            }
            _roundSession.Reconnecting -= SessionStopped;
            _roundSession.Aborted -= SessionStopped;
            _roundSession.Disposed -= SessionStopped;
            _roundSession = null;
        }
    }
}
