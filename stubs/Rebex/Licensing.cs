// Stand-in for the paid Rebex library (not used in this project): only the member that
// Net4.Fiscalization20HRService calls, `Rebex.Licensing.Keys.Add(key)`. It records the key and does nothing else.
using System.Collections.Generic;

namespace Rebex
{
    internal static class Licensing
    {
        public static readonly List<string> Keys = new List<string>();
    }
}
