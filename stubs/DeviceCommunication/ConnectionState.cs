// Replacement for IXVEVO.DeviceCommunication.CSI (not in this repository): the connection states now in force.
using System.Collections.Generic;

namespace IXVEVO.DeviceCommunication.CSI
{
    public interface IConnectionState
    {
        void SetState(ConnectionStatusType state);
        void ReplaceState(ConnectionStatusType oldState, ConnectionStatusType newState);
        bool HasState(ConnectionStatusType state);
    }

    public class ConnectionState : IConnectionState
    {
        private readonly List<ConnectionStatusType> m_states = new List<ConnectionStatusType>();

        public void SetState(ConnectionStatusType state)
        {
            lock (m_states)
            {
                if (!m_states.Contains(state))
                {
                    m_states.Add(state);
                }
            }
        }

        public void ReplaceState(ConnectionStatusType oldState, ConnectionStatusType newState)
        {
            lock (m_states)
            {
                m_states.Remove(oldState);
            }

            SetState(newState);
        }

        public bool HasState(ConnectionStatusType state)
        {
            lock (m_states)
            {
                return m_states.Contains(state);
            }
        }
    }
}
