/*
 * Collects transient status for the UI (queued messages, progress entries and areas needing a
 * refresh) and lets callers long-poll for changes. The collections and waiters are static, so
 * every instance shares one status; _statusLock guards the status lists and _waitersLock guards
 * the waiters. Each mutation ends with NotifyChanged, which wakes every pending
 * WaitForChangeAsync. The woken caller then reads GetStatusViewModel, which expires old messages,
 * shows the head message or else the first progress entry, hands out the refresh areas and adds
 * document details from services resolved per call.
 */
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Status
{
    public class StatusService : IStatusService
    {
        private readonly ILogger<StatusService> _logger;
        private readonly IServiceProvider _serviceProvider;
        private static readonly object _waitersLock = new();
        private static readonly object _statusLock = new();


        /// <summary>
        /// One-shot waiters: NotifyChanged completes and clears all of them, so each wait registers
        /// a fresh one.
        /// </summary>
        private static List<TaskCompletionSource<bool>> _waiters = new List<TaskCompletionSource<bool>>();

        /// <summary>
        /// Kept in arrival order; index 0 is the message on display, and a StartDisplay of
        /// DateTime.MinValue means it has not been shown yet.
        /// </summary>
        private static List<Message> _messages = new List<Message>();
        private static List<Progress> _progresses = new List<Progress>();
        /// <summary>
        /// A set, so repeated requests for one area before the next read collapse into one.
        /// </summary>
        private static HashSet<Area> _areasToRefresh = new HashSet<Area>();

        public StatusService(ILogger<StatusService> logger, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
        }

        public void AddMessage(MessageType messageType, string text, int minShowDurationSeconds = 2, int maxShowDurationSeconds = 5)
        {
            lock (_statusLock)
            {
                _messages.Add(new Message { MessageType = messageType, Text = text, MinShowDurationSeconds = minShowDurationSeconds, MaxShowDurationSeconds = maxShowDurationSeconds });
            }
            NotifyChanged();
        }

        public void AddProgress(Guid id, string caption, float initialPercent)
        {
            lock (_statusLock)
            {
                _progresses.Add(new Progress { ID = id, Caption = caption, Percent = initialPercent });
            }
            NotifyChanged();
        }

        public void UpdateProgress(Guid id, float percent, string? caption = null)
        {
            lock (_statusLock)
            {
                // Here and in RemoveProgress, an unknown id changes nothing and returns before
                // NotifyChanged, so waiters are not woken.
                var progress = _progresses.Where(p => p.ID == id).FirstOrDefault();
                if (progress != null)
                {
                    progress.Percent = percent;
                    if (caption != null) progress.Caption = caption;
                }
                else return;
            }
            NotifyChanged();
        }

        public void RemoveProgress(Guid id)
        {
            lock (_statusLock)
            {
                var progress = _progresses.Where(p => p.ID == id).FirstOrDefault();
                if (progress != null)
                {
                    _progresses.Remove(progress);
                }
                else return;
            }
            NotifyChanged();
        }

        public void RefreshArea(Area area)
        {
            lock (_statusLock)
            {
                if (!_areasToRefresh.Contains(area))
                {
                    _areasToRefresh.Add(area);
                }
            }
            NotifyChanged();
        }

        public void DismissMessage()
        {
            // A head message that has not been read yet is kept; waiters are notified either way.
            lock (_statusLock)
            {
                // Only the head message is the one on display.
                if (_messages.Count > 0 && _messages[0].StartDisplay != DateTime.MinValue)
                    _messages.RemoveAt(0);
            }
            NotifyChanged();
        }

        public void NotifyChanged()
        {
            TaskCompletionSource<bool>[] waitersToNotify;
            lock (_waitersLock)
            {
                // Waiters are copied and cleared under the lock, then completed outside it, so no
                // waiter is completed while the lock is held.
                waitersToNotify = _waiters.ToArray();
                _waiters.Clear();
            }

            foreach (var waiter in waitersToNotify)
            {
                // TrySetResult does nothing to a waiter its token has already cancelled.
                waiter.TrySetResult(true);
            }
        }

        public async Task WaitForChangeAsync(CancellationToken cancellationToken)
        {
            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // thread that notifies or cancels.
            var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            lock (_waitersLock)
            {
                _waiters.Add(waiter);
            }

            // On cancellation the waiter is removed and cancelled, so the await throws; an
            // already-cancelled token runs this at once. Disposing the registration after the
            // await detaches it.
            using var registration = cancellationToken.Register(() =>
            {
                lock (_waitersLock)
                {
                    _waiters.Remove(waiter);
                }

                waiter.TrySetCanceled(cancellationToken);
            });

            await waiter.Task.ConfigureAwait(false);
        }

        public bool HasTransientStatus { get { lock (_statusLock) { return _messages.Count > 0 || _progresses.Count > 0; } } }

        public StatusViewModel GetStatusViewModel()
        {
            // Services are resolved per call and may be null; each use below tolerates a missing
            // service.
            var userSettingsService = _serviceProvider.GetService<IUserSettingsService>();
            var dataService = _serviceProvider.GetService<IDataService>();
            try
            {
                return new StatusViewModel()
                {
                    Status = GetStatusViewModel_Status(),
                    HasDocument = dataService?.HasDocument ?? false,
                    PendingNotice = _serviceProvider.GetService<Distribution.NoticeService>()?.Pending != null,
                    ShowTransactionCount = userSettingsService?.UserSettings?.CurrentView == Area.Transactions,
                    TransactionCount = GetSelectedAccountTransactionCount(dataService, userSettingsService),
                    PlayCashierSound = userSettingsService?.UserSettings?.PlayCashierSound ?? true
                };
            }
            catch (Exception ex)
            {
                // Any failure while building the model becomes an error status with the exception
                // type and message, and the other fields keep their defaults.
                var viewModel = new StatusViewModel()
                {
                    Status = new StatusViewModel_Status
                    {
                        Type = MessageType.Error.ToString(),
                        Caption = ex.GetType().Name + ": " + ex.Message
                    }
                };

                _logger.LogError("{0}: {1}", ex.GetType().Name, ex.Message);

                return viewModel;
            }
        }

        private int GetSelectedAccountTransactionCount(IDataService dataService, IUserSettingsService userSettingsService)
        {
            // A count is computed only on the transactions view, with a document open and a
            // non-zero current account; otherwise it is 0.
            if (userSettingsService?.UserSettings?.CurrentView != Area.Transactions)
                return 0;
            if (dataService == null || !dataService.HasDocument)
                return 0;
            int accountId = userSettingsService?.UserSettings?.CurrentAccountID ?? 0;
            if (accountId == 0)
                return 0;

            // Only the two date sorts are kept; any other saved sort is counted as date
            // descending.
            var sort = userSettingsService.UserSettings.CurrentTransactionsSort;
            if (sort != TransactionsSort.DateAscending && sort != TransactionsSort.DateDescending)
                sort = TransactionsSort.DateDescending;
            var registerFilterService = _serviceProvider.GetService<IRegisterFilterService>();
            var filter = registerFilterService?.Get(dataService.CurrentPath, accountId);
            // Only the out count is used; the returned transactions are discarded.
            dataService.GetFilteredAndSortedTransactions(accountId, sort, filter, 0, 0, out int count);
            return count;
        }

        private StatusViewModel_Status GetStatusViewModel_Status()
        {
            lock (_statusLock)
            {
                var status = new StatusViewModel_Status()
                {
                };

                // Walks backwards so that RemoveAt does not shift entries still to be visited.
                for (int i = _messages.Count - 1; i >= 0; i--)
                {
                    // A shown message with at least two messages after it is dropped once its
                    // minimum time has passed: with three queued and the head shown 3 s ago
                    // (minimum 2), i = 0 < 3 - 2, so it is removed.
                    if (_messages.Count > 1 && i < _messages.Count - 2 && _messages[i].StartDisplay != DateTime.MinValue)
                    {
                        if (_messages[i].StartDisplay < DateTime.Now.AddSeconds(-_messages[i].MinShowDurationSeconds))
                        {
                            _messages.RemoveAt(i);
                            continue;
                        }
                    }
                    // Any shown message is dropped once its maximum time has passed, whatever is
                    // queued behind it.
                    if (_messages[i].StartDisplay != DateTime.MinValue)
                    {
                        if (_messages[i].StartDisplay < DateTime.Now.AddSeconds(-_messages[i].MaxShowDurationSeconds))
                        {
                            _messages.RemoveAt(i);
                        }
                    }
                }
                if (_messages.Count > 0)
                {
                    if (_messages[0].StartDisplay == DateTime.MinValue)
                    {
                        // The display clock starts at the first read that shows the message, not
                        // when the message was added.
                        _messages[0].StartDisplay = DateTime.Now;
                    }
                    status.Type = _messages[0].MessageType.ToString();
                    status.Caption = _messages[0].Text;
                }
                else if (_progresses.Count > 0)
                {
                    // Progress shows only when no message is queued, and only the first progress
                    // entry is shown.
                    status.Type = "Progress";
                    status.Caption = _progresses[0].Caption;
                    status.ProgressPercent = _progresses[0].Percent;
                }
                // Areas go to this one read and are cleared, so each refresh request reaches a
                // single poll.
                if (_areasToRefresh.Count > 0)
                {
                    status.AreasToRefresh = _areasToRefresh.ToArray();
                    _areasToRefresh.Clear();
                }
                return status;
            }
        }
    }
}
