// Replacement for IXVEVO.CommonTools.CSI (not in this repository): keeps the user errors in the order they
// were set. The title of the first error is the string "<error>Title"; each error's detail is the string of
// the detail key it was set with, or of its own name; a missing string falls back to the key or the name.
using System.Collections.Generic;

namespace IXVEVO.CommonTools.CSI
{
    public class UserErrors : IUserErrors
    {
        private readonly IStringLookup m_stringLookup;
        private readonly List<KeyValuePair<UserError, string>> m_errors = new List<KeyValuePair<UserError, string>>();
        private readonly object m_lock = new object();

        public UserErrors(IStringLookup stringLookup)
        {
            m_stringLookup = stringLookup;
        }

        public bool IsUserErrorPresent
        {
            get { lock (m_lock) { return m_errors.Count > 0; } }
        }

        public void SetError(UserError userError)
        {
            SetError(userError, null);
        }

        public void SetError(UserError userError, string detailKey)
        {
            lock (m_lock)
            {
                m_errors.Add(new KeyValuePair<UserError, string>(userError, detailKey));
            }
        }

        public void ClearErrors()
        {
            lock (m_lock)
            {
                m_errors.Clear();
            }
        }

        public string GetErrorTitle()
        {
            lock (m_lock)
            {
                if (m_errors.Count == 0)
                {
                    return string.Empty;
                }

                return Lookup(m_errors[0].Key + "Title", m_errors[0].Key.ToString());
            }
        }

        public List<string> GetErrorStrings()
        {
            List<string> details = new List<string>();

            lock (m_lock)
            {
                foreach (KeyValuePair<UserError, string> error in m_errors)
                {
                    string key = error.Value ?? error.Key.ToString();
                    details.Add(Lookup(key, key));
                }
            }

            return details;
        }

        private string Lookup(string key, string fallback)
        {
            return m_stringLookup.GetString(key) ?? fallback;
        }
    }
}
