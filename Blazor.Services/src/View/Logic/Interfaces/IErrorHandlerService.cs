/*
 * Declares one asynchronous operation for reporting an error by title, message and optional
 * exception.
 */
using System;
using System.Threading.Tasks;

namespace Blazor.Services.View.Logic.Interfaces
{
    public interface IErrorHandlerService
    {
        /// <summary>
        /// The exception may be null, and both flags default to true when omitted.
        /// </summary>
        Task HandleErrorAsync(string title, string message, Exception? ex = null, bool isEvent = true, bool addNotification = true);
    }
}
