/*
 * Declares a view that reloads when the selected client changes, runs that work with a
 * cancellation token, and can cancel it.
 */
using System;
using System.Threading;

namespace DorroZo.Core.Interfaces
{
    internal interface IClientFiltered
    {
        void ClientSelectionChanged();

        Action LoadCancelled { get; set; }

        /// <summary>
        /// The completion action is optional and defaults to null.
        /// </summary>
        void RunCancellableAsync(Action<object> action, CancellationToken ct, Action onCompleteAction = null);

        bool ClientSelected { get; set; }

        object ParentUserControl { get; set; }

        void CancelLoad();
    }
}
