using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RpgMakerSaveEdit.Vx
{
    public class RbObject : IEnumerable
    {
        public RbObject(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }

        /// <summary>
        /// Keys compare ordinally, so member names are case-sensitive.
        /// </summary>
        private Dictionary<string, object?> Members { get; } = new Dictionary<string, object?>(System.StringComparer.Ordinal);

        private Dictionary<string, Offset> Offsets { get; } = new Dictionary<string, Offset>(System.StringComparer.Ordinal);

        /// <summary>
        /// Throws KeyNotFoundException for a missing member; use TryGetMember to test first.
        /// </summary>
        public object? this[string key] => Members[key];

        [ExcludeFromCodeCoverage]
        public override string ToString() => ClassName;

        public IEnumerator GetEnumerator() => Members.Values.GetEnumerator();

        public bool TryGetMember<T>(string key, out T value)
        {
            return Members.TryGetValueOfType(key, out value);
        }

        public bool TryGetString(string member, out string? str)
        {
            // Strings are parsed as raw bytes, so the member must hold a byte array.
            if (!TryGetMember(member, out byte[]? stringBytes))
            {
                str = null;
                return false;
            }

            // We use UTF8 encoding because that's what RPG Maker MV and MZ use.
            // If an RPG Maker VX/ACE game uses some language incompatible with UTF-8
            // then the RPG Maker VX/ACE IDE should also have that problem.
            str = Encoding.Utf8.GetString(stringBytes);
			// An empty string still sets str to "" but returns false.
			return !string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Gets the offsets of the given member.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>The offsets.</returns>
        public Offset GetMemberOffset(string key)
        {
            return Offsets[key];
        }

        public void Add(string key, object? value, Offset offset)
        {
            // A duplicate key throws here before Offsets is touched, so the two dictionaries stay
            // in step.
            Members.Add(key, value);
            Offsets.Add(key, offset);
        }
    }
}
