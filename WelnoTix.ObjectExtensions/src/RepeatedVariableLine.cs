/*
 * A single line of variables; RepeatedVariable sorts lines by Priority, lowest first.
 */
using System.Collections.Generic;

namespace WelnoTix.ObjectExtensions
{
    public class RepeatedVariableLine
    {
        public int Priority { get; set; }
        public List<Variable> Variables { get; set; } = new List<Variable>();
    }
}
