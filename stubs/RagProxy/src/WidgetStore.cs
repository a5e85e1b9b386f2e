// Stand-in for the game's RAG widget banks: the widgets the game would create, kept as paths with values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RagProxy
{
    /// <summary>
    /// The game's widgets, by '/'-separated path and by id. A widget comes into being when it is
    /// first written (or pressed), with the type of the value written; the groups above it are
    /// implied by its path. Thread-safe.
    /// </summary>
    public class WidgetStore
    {
        private class Entry
        {
            public UInt32 Id;
            public Object Value;
            public Int32 Presses;
        }

        private readonly Object _lock = new Object();
        private readonly Dictionary<String, Entry> _byPath = new Dictionary<String, Entry>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<UInt32, String> _paths = new Dictionary<UInt32, String>();
        private readonly Dictionary<String, Int32> _bankReferences = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);
        private UInt32 _nextId = 1;

        private static String Normalise(String path)
        {
            return ((path ?? String.Empty).Trim('/'));
        }

        /// <summary>
        /// Whether a widget or a group (the path above a widget) exists at path.
        /// </summary>
        public bool Exists(String path)
        {
            path = Normalise(path);
            lock (_lock)
            {
                return (_byPath.ContainsKey(path) || ChildNames(path) != null);
            }
        }

        public bool Exists(UInt32 id)
        {
            lock (_lock)
            {
                return (_paths.ContainsKey(id));
            }
        }

        /// <summary>
        /// The id of the widget at path; an unknown path throws KeyNotFoundException.
        /// </summary>
        public UInt32 GetId(String path)
        {
            lock (_lock)
            {
                Entry entry;
                if (!_byPath.TryGetValue(Normalise(path), out entry))
                {
                    throw new KeyNotFoundException(String.Format("No widget at '{0}'.", path));
                }
                return (entry.Id);
            }
        }

        /// <summary>
        /// The path of the widget with id; an unknown id throws KeyNotFoundException.
        /// </summary>
        public String GetPath(UInt32 id)
        {
            lock (_lock)
            {
                String path;
                if (!_paths.TryGetValue(id, out path))
                {
                    throw new KeyNotFoundException(String.Format("No widget with id {0}.", id));
                }
                return (path);
            }
        }

        /// <summary>
        /// The value of the widget at path when it holds a T; otherwise fallback.
        /// </summary>
        public T Read<T>(String path, T fallback)
        {
            lock (_lock)
            {
                Entry entry;
                if (_byPath.TryGetValue(Normalise(path), out entry) && entry.Value is T)
                {
                    return ((T)entry.Value);
                }
                return (fallback);
            }
        }

        /// <summary>
        /// The value of the widget at path, whatever its type; null when there is none.
        /// </summary>
        public Object Read(String path)
        {
            return (Read<Object>(path, null));
        }

        /// <summary>
        /// Sets the value of the widget at path, creating the widget when it is new.
        /// </summary>
        public void Write(String path, Object value)
        {
            lock (_lock)
            {
                GetOrCreate(path).Value = value;
            }
        }

        /// <summary>
        /// Presses the button at path, creating it when it is new.
        /// </summary>
        public void Press(String path)
        {
            lock (_lock)
            {
                GetOrCreate(path).Presses++;
            }
        }

        /// <summary>
        /// How often the button at path has been pressed.
        /// </summary>
        public Int32 Presses(String path)
        {
            lock (_lock)
            {
                Entry entry;
                return (_byPath.TryGetValue(Normalise(path), out entry) ? entry.Presses : 0);
            }
        }

        /// <summary>
        /// The names of the widgets and groups right below the group at path ("" for the root);
        /// null when there is no such group.
        /// </summary>
        public String[] GetChildNames(String path)
        {
            lock (_lock)
            {
                return (ChildNames(Normalise(path)));
            }
        }

        /// <summary>
        /// Adds (delta 1) or removes (delta -1) a reference to the bank at path; a count never goes
        /// below zero.
        /// </summary>
        public void ReferenceBank(String path, Int32 delta)
        {
            path = Normalise(path);
            lock (_lock)
            {
                Int32 count;
                _bankReferences.TryGetValue(path, out count);
                _bankReferences[path] = Math.Max(0, count + delta);
            }
        }

        /// <summary>
        /// The references held on the bank at path.
        /// </summary>
        public Int32 BankReferences(String path)
        {
            lock (_lock)
            {
                Int32 count;
                _bankReferences.TryGetValue(Normalise(path), out count);
                return (count);
            }
        }

        private Entry GetOrCreate(String path)
        {
            path = Normalise(path);
            Entry entry;
            if (!_byPath.TryGetValue(path, out entry))
            {
                entry = new Entry() { Id = _nextId++ };
                _byPath.Add(path, entry);
                _paths.Add(entry.Id, path);
            }
            return (entry);
        }

        private String[] ChildNames(String group)
        {
            String prefix = (group.Length == 0 ? String.Empty : group + "/");
            String[] names = _byPath.Keys
                .Where(path => path.Length > prefix.Length && path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Select(path => path.Substring(prefix.Length).Split('/')[0])
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            return (names.Length == 0 && group.Length > 0 ? null : names);
        }
    }
}
