/*
 * Polls parameters in rounds, keeping one IUpdateGroup per session built by a replaceable factory.
 * A round runs only when the group is enabled and not disposed, no group from the previous round
 * is still pending, and the one-shot timer has stopped; it restarts the timer and asks each
 * connected session's group to update, marking that group pending. Each group's completion
 * callback clears its pending mark and tries again, so rounds never overlap and start at most once
 * per UpdateRate milliseconds. The timer's SynchronizingObject marshals Elapsed through the given
 * ISynchronizeInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Obtanix.DataAccess
{
    public class ParameterPollingGroup : IParameterPollingGroup, IDisposable
    {
        public delegate IUpdateGroup UpdateGroupFactoryMethod(ISession session, int rate, Action<IUpdateGroup> updatedAction);

        private readonly Timer _updateTimer;
        private readonly UpdateGroupFactoryMethod _createUpdateGroup;
        private bool _isDisposed;
        private readonly Dictionary<ISession, IUpdateGroup> _updateGroups = new Dictionary<ISession, IUpdateGroup>();
        /// <summary>
        /// Groups that have been asked to update and have not called back yet; while any remain, no
        /// new round starts.
        /// </summary>
        private readonly IList<IUpdateGroup> _pendingUpdates = new List<IUpdateGroup>();
        private bool _enabled;

        public ParameterPollingGroup(ISynchronizeInvoke synchronizingObject) : this(250, synchronizingObject)
        {
        }

        public ParameterPollingGroup(int updateRate, ISynchronizeInvoke synchronizingObject) : this(updateRate, synchronizingObject, CreateUpdateGroup)
        {
        }

        public ParameterPollingGroup(ISynchronizeInvoke synchronizingObject, UpdateGroupFactoryMethod createUpdateGroup) : this(250, synchronizingObject, createUpdateGroup)
        {
        }

        public ParameterPollingGroup(int updateRate, ISynchronizeInvoke synchronizingObject, UpdateGroupFactoryMethod createUpdateGroup)
        {
            if (synchronizingObject == null)
            {
                // The timer needs the synchronizing object, so null is rejected here with a
                // NullReferenceException.
                throw new NullReferenceException();
            }

            _createUpdateGroup = createUpdateGroup;
            _updateTimer = new Timer(updateRate);
            _updateTimer.SynchronizingObject = synchronizingObject;
            // With AutoReset false the timer fires once per Start and then reports Enabled false,
            // which TryUpdateParameters reads as the minimum interval having passed.
            _updateTimer.AutoReset = false;
            _updateTimer.Elapsed += UpdateTimerElapsed;
            // Switching on from the default false starts the timer straight away, even before any
            // parameter is added.
            Enabled = true;
        }

        public void Dispose()
        {
            // Set first so that callbacks arriving during teardown find the group disposed and
            // start nothing.
            _isDisposed = true;
            Clear();
            _updateTimer.Elapsed -= UpdateTimerElapsed;
            _updateTimer.Dispose();
        }

        public void Clear()
        {
            // Copied and emptied before the loop so that callbacks triggered by clearing a group
            // already see no groups.
            var updateGroups = _updateGroups.ToArray();
            _updateGroups.Clear();

            foreach (var updateGroup in updateGroups)
            {
                updateGroup.Key.Connected -= ParameterSessionConnected;
                updateGroup.Value.Clear();
                _pendingUpdates.Remove(updateGroup.Value);
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // True only on a false-to-true change, which starts a round at once; setting true
                // while already enabled does nothing. Disabling stops the timer; groups already
                // pending still call back, but no new round starts.
                var wasDisabled = !_enabled & value;
                _enabled = value;
                if (wasDisabled)
                {
                    TryUpdateParameters();
                }

                if (!_enabled)
                {
                    _updateTimer.Enabled = false;
                }
            }
        }

        public int UpdateRate
        {
            get
            {
                return (int)_updateTimer.Interval;
            }
            set
            {
                // Groups already created keep the rate they were built with; only groups created
                // afterwards receive the new value.
                _updateTimer.Interval = value;
            }
        }

        public void Add(IUpdateValue parameter, object user)
        {
            GetUpdateGroup(parameter.Session).Add(parameter, user);
            // One subscription per added parameter, so a session with three parameters holds
            // three, and Remove detaches one per call. Adding does not start a round; the
            // parameter is polled from the next round on.
            parameter.Session.Connected += ParameterSessionConnected;
        }

        public void Remove(IUpdateValue parameter, object user)
        {
            var session = parameter.Session;

            if (_updateGroups.ContainsKey(session))
            {
                session.Connected -= ParameterSessionConnected;
                _updateGroups[session].Remove(parameter, user);
                if (_updateGroups[session].IsEmpty)
                {
                    // An emptied group is also dropped from pending so the next round does not
                    // wait on it.
                    _pendingUpdates.Remove(_updateGroups[session]);
                    _updateGroups.Remove(session);
                }
                TryUpdateParameters();
            }
        }

        private void UpdateTimerElapsed(object source, ElapsedEventArgs args)
        {
            TryUpdateParameters();
        }

        private void TryUpdateParameters()
        {
            // Example with UpdateRate 250: if every group finishes at 100 ms, the Elapsed event at
            // 250 ms starts the next round; if the last group finishes at 400 ms, the timer has
            // already stopped and that completion starts the next round at once.
            if (_isDisposed ||
                !_enabled ||
                _pendingUpdates.Count > 0 ||
                _updateTimer.Enabled)
            {
                return;
            }

            if (_enabled)
            {
                // Starting the timer before issuing updates means a group that completes
                // synchronously finds the timer running and cannot start a nested round.
                _updateTimer.Start();
            }

            foreach (var updateGroup in _updateGroups.ToArray())
            {
                if (updateGroup.Key.IsConnected)
                {
                    // Marked pending before UpdateParameters so a completion callback, even a
                    // synchronous one, can remove it. Groups of disconnected sessions are skipped
                    // and do not hold up the round.
                    _pendingUpdates.Add(updateGroup.Value);
                    updateGroup.Value.UpdateParameters();
                }
            }
        }

        private IUpdateGroup GetUpdateGroup(ISession session)
        {
            if (!_updateGroups.ContainsKey(session))
            {
                _updateGroups.Add(session, _createUpdateGroup(session, UpdateRate, UpdateGroupUpdated));
            }

            return _updateGroups[session];
        }

        private void ParameterSessionConnected(ISession session, bool isReconnecting)
        {
            TryUpdateParameters();
        }

        private void UpdateGroupUpdated(IUpdateGroup updateGroup)
        {
            _pendingUpdates.Remove(updateGroup);
            TryUpdateParameters();
        }

        private static IUpdateGroup CreateUpdateGroup(ISession session, int updateRate, Action<IUpdateGroup> updated)
        {
            return new UpdateGroup(updateRate, updated);
        }
    }
}
