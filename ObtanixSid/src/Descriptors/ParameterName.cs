using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// The hierarchical name of a SID item, such as "Engine.Speed.Max". The escaped form joins the
    /// levels with "." and writes a dot inside a level as "..", so the levels ["a.b", "c"] escape
    /// to "a..b.c". DisplayName joins the levels with plain dots.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ParameterNameConverter))]
    public class ParameterName : IComparable
    {
        private const char Separator = '.';

        private string _escapedName;

        /// <summary>
        /// An empty name, with no levels.
        /// </summary>
        public ParameterName()
            : this(string.Empty)
        {
        }

        /// <param name="escapedName">The name in escaped form.</param>
        public ParameterName(string escapedName)
        {
            _escapedName = escapedName ?? string.Empty;
        }

        /// <summary>
        /// The parent's levels followed by subName (unescaped) as one more level.
        /// </summary>
        public ParameterName(ParameterName parent, string subName)
            : this(parent._escapedName)
        {
            AddSubordinate(subName);
        }

        /// <summary>
        /// A new empty name, which stands for "no parameter".
        /// </summary>
        public static ParameterName NullParameterName => new ParameterName();

        public string EscapedName => _escapedName;

        /// <summary>
        /// The unescaped levels; an empty name has none.
        /// </summary>
        public string[] AsArray
        {
            get
            {
                List<string> levels = new List<string>();
                if (_escapedName.Length == 0)
                {
                    return levels.ToArray();
                }
                StringBuilder level = new StringBuilder();
                for (int i = 0; i < _escapedName.Length; i++)
                {
                    if (_escapedName[i] != Separator)
                    {
                        level.Append(_escapedName[i]);
                    }
                    else if (i + 1 < _escapedName.Length && _escapedName[i + 1] == Separator)
                    {
                        level.Append(Separator);
                        i++;
                    }
                    else
                    {
                        levels.Add(level.ToString());
                        level.Clear();
                    }
                }
                levels.Add(level.ToString());
                return levels.ToArray();
            }
        }

        public string DisplayName => string.Join(Separator.ToString(), AsArray);

        public string LastSubName
        {
            get
            {
                string[] levels = AsArray;
                return levels.Length == 0 ? string.Empty : levels[levels.Length - 1];
            }
        }

        /// <summary>
        /// Appends subName (unescaped) as the lowest level of this name.
        /// </summary>
        public void AddSubordinate(string subName)
        {
            string escapedSubName = subName.Replace(".", "..");
            _escapedName = _escapedName.Length == 0 ? escapedSubName : _escapedName + Separator + escapedSubName;
        }

        public ParameterName Clone() => new ParameterName(_escapedName);

        public override string ToString() => DisplayName;

        /// <summary>
        /// Orders names as their display names sort (the settings editor lists settings so).
        /// </summary>
        public int CompareTo(ParameterName other) => string.Compare(DisplayName, other?.DisplayName, StringComparison.CurrentCulture);

        public override bool Equals(object obj)
        {
            ParameterName other = obj as ParameterName;
            return other != null && string.Equals(_escapedName, other._escapedName);
        }

        public override int GetHashCode() => _escapedName.GetHashCode();

        /// <summary>
        /// Orders names by their escaped form, ordinally; a name follows null.
        /// </summary>
        public int CompareTo(object obj) => string.CompareOrdinal(_escapedName, (obj as ParameterName)?._escapedName);
    }
}
