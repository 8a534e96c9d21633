/*
 * Lets a view model raise an event asking its window to close.
 */
using System;

namespace CyneTro.Helper
{
    internal interface IClosableViewModel
    {
        event EventHandler CloseWindowEvent;
    }
}
