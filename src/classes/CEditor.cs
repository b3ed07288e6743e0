using Photooptimizer.Interop.classes;
using Photooptimizer.script;

namespace Photooptimizer.classes
{
    public class CEditor
    {
        public CEditor()
        {
        }
    }
}
