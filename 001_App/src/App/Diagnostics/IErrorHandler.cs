/*
 * Declares a single contract for receiving an exception to handle.
 */
using Fiddler;

using System;

namespace App.Diagnostics
{
    internal interface IErrorHandler
    {
        void HandleException(Exception exception);
    }
}
