/*
 * An Entry subclass that adds no behaviour; its constructor is empty.
 */
using Xamarin.Forms;

namespace PrivaRo.CustomControls
{
    public class CustomEntryReadOnly : Entry
    {
        public CustomEntryReadOnly ()
        {
        }
    }
}
