// Stand-in for the integration host's processor base: it validates the configuration, runs the
// processor and lets the host cancel it. See README.md.
using Mongoose.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;

namespace Mongoose.Process
{
    /// <summary>
    /// Marks a processor that runs until the host cancels it.
    /// </summary>
    public interface ILongRunningProcess
    {
    }

    public abstract class Processor : IDisposable
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// Returns a MayNotContinue prompt for each [Required] setting that is missing, without
        /// running; otherwise runs the processor.
        /// </summary>
        public IEnumerable<Prompt> Execute()
        {
            var missing = MissingSettings(this, GetType().Name).ToList();
            return missing.Count > 0 ? missing : Execute_Subclass();
        }

        private static IEnumerable<Prompt> MissingSettings(object configuration, string path)
        {
            foreach (var property in configuration.GetType().GetProperties().Where(x => x.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(configuration);
                var required = property.GetCustomAttributes(typeof(RequiredAttribute), true).Cast<RequiredAttribute>().FirstOrDefault();
                if (required != null && !required.IsValid(value))
                {
                    yield return new Prompt { Message = $"{path}.{property.Name} is required.", Severity = PromptSeverity.MayNotContinue };
                }
                else if (value is ITraversable)
                {
                    foreach (var prompt in MissingSettings(value, $"{path}.{property.Name}"))
                    {
                        yield return prompt;
                    }
                }
            }
        }

        protected abstract IEnumerable<Prompt> Execute_Subclass();

        /// <summary>
        /// The host's way to stop a run.
        /// </summary>
        public void Cancel()
        {
            _cancellation.Cancel();
        }

        protected bool IsCancellationRequested => _cancellation.IsCancellationRequested;

        protected void CheckCancellationToken()
        {
            _cancellation.Token.ThrowIfCancellationRequested();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancellation.Dispose();
            }
        }
    }
}
