/*
 * Reports an error by logging it and building an error notification whose content adds the
 * exception message when one is given. When requested, it stores that notification through the API
 * and signals listeners that notifications changed. It then shows an error toast for 5000 ms. A
 * failure while storing is logged and does not stop the toast, and any other failure is logged and
 * caught so the method does not rethrow.
 */
using System;
using System.Threading.Tasks;
using Blazor.Services.Api.AUser.Interfaces;
using Blazor.Services.View.Events.Interfaces;
using Blazor.Services.View.Logic.Interfaces;
using Shared.Model.Common;
using Shared.Model.DTO.Users;
using Microsoft.Extensions.Logging;

namespace Blazor.Services.View.Logic
{
    public class ErrorHandlerService : IErrorHandlerService
    {
        private readonly INotificationApiService _notificationService;
        private readonly ILogger<ErrorHandlerService> _logger;
        private readonly INotificationEventService _notificationEventService;

        public ErrorHandlerService(
            INotificationApiService notificationService,
            ILogger<ErrorHandlerService> logger,
            INotificationEventService notificationEventService)
        {
            _notificationService = notificationService;
            _logger = logger;
            _notificationEventService = notificationEventService;
        }

        public async Task HandleErrorAsync(string title, string message, Exception? ex = null, bool isEvent = true, bool addNotification = true)
        {
            try
            {
                _logger.LogError(ex, message);

                // Content example: message "Save failed" with an exception message "Timeout" gives
                // "Save failed\n\nTimeout"; with no exception it is just the message.
                var notification = new NotificationDto
                {
                    Title = title,
                    Content = message + (ex != null ? $"\n\n{ex.Message}" : string.Empty),
                    Category = "Error",
                    Icon = "error",
                    Read = false,
                    IsEvent = isEvent
                };

                if (addNotification)
                {
                    // This inner catch keeps a failed store or change signal from skipping the
                    // toast below.
                    try
                    {
                        // The change signal runs only after the create call returns without an
                        // exception, so listeners reload only when something was stored.
                        await _notificationService.CreateNotificationAsync(notification);
                        // Immediately refresh the bell badge/list
                        await _notificationEventService.NotifyChangeAsync();
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Error while storing error notification");
                    }
                }

                // Fire the real-time toast event
                _notificationEventService.ShowToast(EToastType.Error, notification.Content, notification.Title, 5000);
            }
            catch (Exception e)
            {
                // The outer catch covers logging, building the notification and showing the toast.
                _logger.LogError(e, "Error while handling error notification");
                // Swallow the error or handle it gracefully — we don't want the error handler to cause more errors.
            }
        }
    }
}
