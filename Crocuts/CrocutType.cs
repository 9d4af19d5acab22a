using System.Runtime.InteropServices;

namespace Crocuts
{
    /// <summary>
    /// A shortcut launches its targets as they are; a function puts an argument into each
    /// target's ArgumentRange first.
    /// </summary>
    [ComVisible(true)]
    public enum CrocutType
    {
        Shortcut,
        Function
    }
}
