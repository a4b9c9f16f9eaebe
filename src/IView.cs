/*
 * Contract for views exposing a read-only view model of type T.
 */
using System.Windows.Controls;

namespace SMI2
{
    interface IView<T>
    {
        T ViewModel { get; }
    }
}
