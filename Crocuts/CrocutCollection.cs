using System.Runtime.InteropServices;

namespace Crocuts
{
    /// <summary>
    /// The crocut list; each item is a &lt;Crocut&gt; element in the file.
    /// </summary>
    [ComVisible(true)]
    public class CrocutCollection : ObservableItemCollection<Crocut>
    {
    }
}
