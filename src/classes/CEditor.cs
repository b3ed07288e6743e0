/*
 * Empty class whose only member is a parameterless constructor that does nothing.
 */
using Photooptimizer.Interop.classes;

namespace Photooptimizer.classes
{
    public class CEditor
    {
        public CEditor()
        {
        }
    }
}
