/*
 * Wraps a dictionary of shader programs keyed by name and gives read access to it: lookup by name,
 * an existence check, keys, values and enumeration of the pairs. The dictionary constructor keeps
 * the given dictionary itself, so later changes to it show through.
 */
using System.Collections;
using System.Collections.Generic;

namespace Brivizo
{
    public class ShaderProgramCollection : IEnumerable<KeyValuePair<string, ShaderProgram>>
    {
        private Dictionary<string, ShaderProgram> programs;

        public ShaderProgramCollection()
        {
            this.programs = new Dictionary<string, ShaderProgram>();
        }
        public ShaderProgramCollection(Dictionary<string, ShaderProgram> dict)
        {
            this.programs = dict;
        }

        /// <summary>
        /// Returning the struct enumerator lets foreach run without allocating.
        /// </summary>
        public Dictionary<string, ShaderProgram>.Enumerator GetEnumerator()
        {
            return this.programs.GetEnumerator();
        }

        IEnumerator<KeyValuePair<string, ShaderProgram>> IEnumerable<KeyValuePair<string, ShaderProgram>>.GetEnumerator()
        {
            return this.programs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool HasProgram(string name)
        {
            return this.programs.ContainsKey(name);
        }

        /// <summary>
        /// A missing name throws KeyNotFoundException from the dictionary; check HasProgram first
        /// when a name may be absent.
        /// </summary>
        public ShaderProgram this[string name]
        {
            get
            {
                return programs[name];
            }
        }

        public Dictionary<string, ShaderProgram>.ValueCollection Values { get { return this.programs.Values; } }
        public Dictionary<string, ShaderProgram>.KeyCollection Names { get { return this.programs.Keys; } }
    }
}
