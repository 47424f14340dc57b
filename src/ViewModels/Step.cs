/*
 * Base for a view model that reacts to being the main view model's current step and to its own
 * validation state. The constructor subscribes to MainViewModel's change notifications: when this
 * instance becomes CurrentStep it runs ActivateAsync once, when it stops being current it runs
 * DeactivateAsync once, and in both cases it raises IsCurrent. Every HasErrors notification from
 * the validation base makes NextCommand re-query whether it can execute. Subclasses override the
 * hooks, CommitAsync and GetPropertiesOverview, and use RunAsync to run work on a thread-pool
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ALTALIX.Diver.GateSConfigurator.ViewModels
{
    public abstract class Step : ValidationViewModelBase
    {
        /// <summary>
        /// Remembers whether this step was current at the last CurrentStep notification, so each
        /// hook runs only when that state actually changes.
        /// </summary>
        private bool wasCurrent = false;
        public abstract string Header { get; }

        protected MainViewModel MainViewModel { get; private set; }

        private bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            protected set
            {
                if (value != isBusy)
                {
                    isBusy = value;
                    OnPropertyChanged(() => IsBusy);
                }
            }
        }

        private bool isValid;

        public bool IsValid
        {
            get { return isValid; }
            private set
            {
                if (value != isValid)
                {
                    isValid = value;
                    OnPropertyChanged(() => IsValid);
                }
            }
        }

        public bool IsCurrent
        {
            // Reference comparison, so only this exact instance counts as current.
            get { return this.MainViewModel.CurrentStep == this; }
        }

        private List<Func<bool>> evaluationCritiria = new List<Func<bool>>();

        protected Step(MainViewModel mainViewModel)
        {
            this.MainViewModel = mainViewModel;
            // The handler is attached to MainViewModel and matches the literal name "CurrentStep",
            // so it only fires if MainViewModel raises that exact property name.
            this.MainViewModel.PropertyChanged += async (sender, args) =>
            {
                if (args.PropertyName == "CurrentStep")
                {
                    if (IsCurrent)
                    {
                        if (!wasCurrent)
                        {
                            // The flag changes before the awaited hook, so a change during it
                            // neither repeats nor loses the hook; IsCurrent is raised after it.
                            wasCurrent = true;
                            await ActivateAsync();
                        }
                        OnPropertyChanged(() => IsCurrent);
                    }
                    else
                    {
                        if (wasCurrent)
                        {
                            wasCurrent = false;
                            await DeactivateAsync();
                        }
                        OnPropertyChanged(() => IsCurrent);
                    }
                }
            };

            // The validation base raises HasErrors after revalidating any changed property, so
            // this keeps the next command's enabled state in step with this step's errors.
            this.PropertyChanged += async (sender, args) =>
            {
                if (args.PropertyName == "HasErrors")
                {
                    // The main view model's next command, which a view can enable only while no
                    // errors remain.
                    this.MainViewModel.NextCommand.RaiseCanExecuteChanged();
                }
            };
        }

        protected virtual async Task ActivateAsync()
        {
        }

        protected virtual async Task DeactivateAsync()
        {
        }

        /// <summary>
        /// By default committing always succeeds; overrides return false to signal failure.
        /// </summary>
        public virtual async Task<bool> CommitAsync()
        {
            return true;
        }

        protected void InvokeUI(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Bridges a synchronous action to an awaitable task: the action runs on a thread-pool
        /// thread and the TaskCompletionSource completes when it finishes. Any exception it throws
        /// is stored on the task and rethrown at the await.
        /// </summary>
        protected async Task RunAsync(Action action)
        {
            var completion = new TaskCompletionSource<bool>();

            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    action();

                    completion.SetResult(true);
                }
                catch (Exception ex)
                {
                    // Something went wrong, just fail
                    completion.SetException(ex);
                }
            });

            // Wait for completion
            await completion.Task;
        }

        /// <summary>
        /// Default is an empty overview; overrides supply name/value pairs.
        /// </summary>
        public virtual Dictionary<string, string> GetPropertiesOverview()
        {
            return new Dictionary<string, string> { };
        }
    }
}
