/*
 * Event arguments that pass one status string to event handlers.
 */
using System;

namespace telvoTro
{
    public class MyStatusEventArgs : EventArgs
    {
        public string Status { get; set; }
    }
}
