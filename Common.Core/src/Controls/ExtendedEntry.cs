/*
 * An Entry subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class ExtendedEntry : Entry
    {
    }
}
